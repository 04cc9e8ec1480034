namespace aries.lang.profile
{
	/// <summary>
	/// Service tracing as the hooks see it: the real ProfileServiceImpl, or ProfileDummyImpl when
	/// tracing is off.
	/// </summary>
	public interface IProfileService
	{
	}

	/// <summary>
	/// Outgoing-call tracing: the real ProfileExternalCallImpl, or ProfileExternalCallDummyImpl.
	/// </summary>
	public interface IProfileExternalCall
	{
	}
}
