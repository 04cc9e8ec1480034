/*
 * Wraps a response stream and inserts a transaction id list into the body once. The list is read
 * from HttpContext.Items under FEM_ID_LIST at the first write; if it is absent, every byte passes
 * through. Otherwise each write searches the outgoing bytes for the encoded mark through a
 * MultiBufferIndexer, and at the position it returns, the encoded id list is written, followed by
 * the rest of the buffer. After the insertion, or after a first write with no list,
 * _replacedTxidList makes later writes plain pass-through. Reads, seeks and lengths go straight to
 * the wrapped stream.
 */
using System;
using System.Text;
using Microsoft.AspNetCore.Http;

namespace aries
{
    /// <summary>
    /// 응답 스트림에서 intg 마크를 찾아 그 앞에 컨텍스트의 id 목록을 끼워 넣는다.
    /// </summary>
    public class ResponseCaptureStream : System.IO.Stream
    {
        private readonly System.IO.Stream _orgStreamToCapture;
        private readonly System.Text.Encoding _responseEncoding;
        private readonly HttpContext _context;

        private const string _intgMark = "VALREBEX_FRONT@INTG";
        /// <summary>
        /// The id list must be stored under this key in HttpContext.Items as a string; any other
        /// type yields null through the as cast and disables insertion.
        /// </summary>
        public const string FEM_ID_LIST = "fem.idlist";

        /// <summary>
        /// Encoded once with the response encoding so the byte search matches how the body is
        /// encoded.
        /// </summary>
        private readonly byte[] _intgMarkBytes;

        private string _txIdList;

        private readonly aries.util.MultiBufferIndexer _mbi;
        private bool _replacedTxidList = false;

        public ResponseCaptureStream(System.IO.Stream streamToCapture, HttpContext context, Encoding responseEncoding)
        {
            _context = context;
            _responseEncoding = responseEncoding;
            _orgStreamToCapture = streamToCapture;
            _mbi = new aries.util.MultiBufferIndexer();
            _intgMarkBytes = responseEncoding.GetBytes(_intgMark);
        }

        public override bool CanRead
        {
            get { return _orgStreamToCapture.CanRead; }
        }

        public override bool CanSeek
        {
            get { return _orgStreamToCapture.CanSeek; }
        }

        public override bool CanWrite
        {
            get { return _orgStreamToCapture.CanWrite; }
        }

        public override void Flush()
        {
            _orgStreamToCapture.FlushAsync();
        }

        public override async System.Threading.Tasks.Task FlushAsync(System.Threading.CancellationToken cancellationToken)
        {
            await _orgStreamToCapture.FlushAsync(cancellationToken);
        }

        public override long Length
        {
            get { return _orgStreamToCapture.Length; }
        }

        public override long Position
        {
            get { return _orgStreamToCapture.Position; }
            set { _orgStreamToCapture.Position = value; }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return _orgStreamToCapture.Read(buffer, offset, count);
        }

        public override long Seek(long offset, System.IO.SeekOrigin origin)
        {
            return _orgStreamToCapture.Seek(offset, origin);
        }

        public override void SetLength(long value)
        {
            _orgStreamToCapture.SetLength(value);
        }

        public override async System.Threading.Tasks.Task WriteAsync(byte[] buffer, int offset, int count, System.Threading.CancellationToken cancellationToken)
        {
            if (!_replacedTxidList)
            {
                _mbi.SetBuffer(buffer, offset, count);
                SetupIdFromContext();
                // The id list must already be in Items at the first write: this branch sets the
                // flag, so later writes never read Items again.
                if (_txIdList == null)
                { // no front, pass rest all writings
                    await _orgStreamToCapture.WriteAsync(buffer, offset, count);
                    _replacedTxidList = true;
                    return;
                }
                // nPos is an absolute index into buffer, which is why offset is subtracted from it
                // below.
                int nPos = _mbi.FindAndGetNextStartPos(_intgMarkBytes);
                if (nPos != -1)
                { //found
                    await _orgStreamToCapture.WriteAsync(buffer, offset, nPos - offset);
                    await WriteValrebexFrontInfoAsync(_orgStreamToCapture, _txIdList);
                    // Example: offset 0, count 100 and nPos 40 write bytes 0-39, then the id list,
                    // then the remaining 60 bytes starting at index 40.
                    count -= (nPos - offset); //start
                    offset = nPos; //start new from nPos
                    _replacedTxidList = true;
                }
            }

            if (!_replacedTxidList)
            {
                // Runs for every write in which the mark was not found, before that buffer is
                // written unchanged in full.
                _mbi.SetPrefix(buffer, _intgMarkBytes.Length);
            }

            // count is zero when the returned position is the end of the buffer, leaving nothing
            // more to write.
            if (count != 0)
            {
                await _orgStreamToCapture.WriteAsync(buffer, offset, count);
            }
        }

        public override async System.Threading.Tasks.Task<int> ReadAsync(byte[] buffer, int offset, int count, System.Threading.CancellationToken cancellationToken)
        {
            return await _orgStreamToCapture.ReadAsync(buffer, offset, count, cancellationToken);
        }

        /// <summary>
        /// Synchronous twin of WriteAsync with the same steps; a change to one has to be mirrored
        /// in the other.
        /// </summary>
        public override void Write(byte[] buffer, int offset, int count)
        {
            if (!_replacedTxidList)
            {
                _mbi.SetBuffer(buffer, offset, count);
                SetupIdFromContext();
                if (_txIdList == null)
                { // no front, pass rest all writings
                    _orgStreamToCapture.Write(buffer, offset, count);
                    _replacedTxidList = true;
                    return;
                }
                int nPos = _mbi.FindAndGetNextStartPos(_intgMarkBytes);
                if (nPos != -1)
                { //found
                    _orgStreamToCapture.Write(buffer, offset, nPos - offset);
                    WriteValrebexFrontInfo(_orgStreamToCapture, _txIdList);
                    count -= (nPos - offset); //start
                    offset = nPos; //start new from nPos
                    _replacedTxidList = true;
                }
            }

            if (!_replacedTxidList)
            {
                _mbi.SetPrefix(buffer, _intgMarkBytes.Length);
            }

            if (count != 0)
            {
                _orgStreamToCapture.Write(buffer, offset, count);
            }
        }

        private void SetupIdFromContext()
        {
            // Items is consulted only while no list has been found yet.
            if (_txIdList == null)
            {
                if (_context.Items.ContainsKey(FEM_ID_LIST))
                {
                    this._txIdList = _context.Items[FEM_ID_LIST] as String;
                }
            }
        }

        private void WriteValrebexFrontInfo(System.IO.Stream output, string idList)
        {
            byte[] data = this._responseEncoding.GetBytes(idList);
            output.Write(data, 0, data.Length);
        }

        private async System.Threading.Tasks.Task WriteValrebexFrontInfoAsync(System.IO.Stream output, string idList)
        {
            byte[] data = _responseEncoding.GetBytes(idList);
            await output.WriteAsync(data, 0, data.Length);
        }

        /// <summary>
        /// Also closes the wrapped stream, so the underlying response stream is closed along with
        /// this wrapper.
        /// </summary>
        public override void Close()
        {
            _orgStreamToCapture.Close();
            base.Close();
        }

    }
}
