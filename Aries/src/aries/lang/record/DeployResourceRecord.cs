/*
 * Immutable record describing one deployment resource: an event key, a name, its contents, a
 * modification time, a resource type byte and a size. All fields are set once in the constructor
 * and exposed through read-only properties.
 */
using aries.net;

namespace aries.lang.@record {

	/// <summary>
	/// 애플리케이션의 jar, classpath, xml 등의 설정을 읽어들여서,
	/// Server로 보내는 데 필요한 resource 정보단위
	/// </summary>
	public class DeployResourceRecord {
		private readonly long _deployEventKey; //NOT NULL

		private readonly string _resourceName; //NOT NULL
		private readonly string _contents; //NOT NULL

		private readonly long _lastModified;
		private readonly byte _resType;
		private readonly long _size;

		public long DeployEventKey {
			get {
				return _deployEventKey;
			}
		}

		public string ResourceName {
			get {
				return _resourceName;
			}
		}

		public string Contents {
			get {
				return _contents;
			}
		}

		public long LastModified {
			get {
				return _lastModified;
			}
		}

		public byte ResType {
			get {
				return _resType;
			}
		}

		public long Size {
			get {
				return _size;
			}
		}

		/// <summary>
		/// No argument is validated, so null strings are stored as given.
		/// </summary>
		public DeployResourceRecord(long deployEventKey, string resourceName,
				string contents, long lastModified, byte resType, long size) {
			_deployEventKey = deployEventKey;

			_resourceName = resourceName;
			_contents = contents;

			_lastModified = lastModified;
			_resType = resType;
			_size = size;
		}		
	}
}
