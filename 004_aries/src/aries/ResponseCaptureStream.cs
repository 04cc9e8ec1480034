/*
 * Wraps a response stream and inserts the id list from HttpContext.Items["fem.idlist"] into the
 * outgoing bytes at the position a MultiBufferIndexer reports for the encoded marker. Write and
 * WriteAsync follow the same steps. Each write is handed to the indexer and the id list is looked
 * up, then the buffer is either passed through whole or split at the reported position.
 * _replacedTxidList turns scanning off for good, so at most one insertion happens. Reads, seeks,
 * length and flushing go to the wrapped stream.
 */
using System;
using System.IO;
using System.Text;
using aries.util;

namespace aries
{
    using System.Threading;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Http;

    public class ResponseCaptureStream : Stream
    {
        private readonly Stream _orgStreamToCapture;
        private readonly Encoding _responseEncoding;
        private readonly HttpContext _context;

        /// <summary>
        /// Marker text searched for in the outgoing bytes; its encoded form is kept in
        /// _intgMarkBytes.
        /// </summary>
        private const string _intgMark = "VALREBEX_FRONT@INTG";
        public const string FEM_ID_LIST = "fem.idlist";
        private readonly byte[] _intgMarkBytes;
        /// <summary>
        /// Cached once it is read from HttpContext.Items; after that SetupIdFromContext no longer
        /// looks it up.
        /// </summary>
        private string _txIdList;
        private readonly MultiBufferIndexer _mbi;
        /// <summary>
        /// Set once the id list has been written, or when the first write finds no id list; after
        /// that every write goes straight to the wrapped stream.
        /// </summary>
        private bool _replacedTxidList;

        public ResponseCaptureStream(Stream streamToCapture, HttpContext context, Encoding responseEncoding)
        {
            this._context = context;
            this._responseEncoding = responseEncoding;
            this._orgStreamToCapture = streamToCapture;
            this._mbi = new MultiBufferIndexer();

            // This is the same encoding that WriteValrebexFrontInfo uses, so the inserted text and
            // the marker match the page bytes.
            this._intgMarkBytes = responseEncoding.GetBytes(_intgMark);
        }

        public override bool CanRead { get { return _orgStreamToCapture.CanRead; } }

        public override bool CanSeek { get { return _orgStreamToCapture.CanSeek; } }

        public override bool CanWrite { get { return _orgStreamToCapture.CanWrite; } }

        public override void Flush()
        {
            _orgStreamToCapture.FlushAsync();
        }

        public override async Task FlushAsync(CancellationToken cancellationToken)
        {
            await _orgStreamToCapture.FlushAsync(cancellationToken);
        }

        public override long Length { get { return _orgStreamToCapture.Length; } }

        public override long Position
        {
            get { return _orgStreamToCapture.Position; }
            set { _orgStreamToCapture.Position = value; }
        }

        public override int Read(Byte[] buffer, int offset, int count)
        {
            return _orgStreamToCapture.Read(buffer, offset, count);
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            return _orgStreamToCapture.Seek(offset, origin);
        }

        public override void SetLength(long value)
        {
            _orgStreamToCapture.SetLength(value);
        }

        public override async Task WriteAsync(Byte[] buffer, int offset, int count, CancellationToken cancellationToken)
        {
            if (!_replacedTxidList)
            {
                // The indexer gets this write's bytes before the search. findPos below is an
                // absolute index into buffer, not a count from offset.
                _mbi.SetBuffer(buffer, offset, count);
                this.SetupIdFromContext();
                // The id list must be in Items before the first write. If it is missing then, the
                // flag is set and no later write checks again.
                if (null == _txIdList)
                {
                    await _orgStreamToCapture.WriteAsync(buffer, offset, count);
                    _replacedTxidList = true;
                    return;
                }
                else
                {
                    int findPos = _mbi.FindAndGetNextStartPos(_intgMarkBytes);
                    if (findPos != -1)
                    {
                        // Writes the bytes before findPos, then the id list, and leaves the rest
                        // for the final write. With offset 0, count 100 and findPos 40: 40 bytes
                        // go out, then the id list, then 60 bytes starting at index 40.
                        await _orgStreamToCapture.WriteAsync(buffer, offset, findPos - offset);
                        await WriteValrebexFrontInfoAsync(_orgStreamToCapture, _txIdList);
                        count -= (findPos - offset);
                        offset = findPos;
                        _replacedTxidList = true;
                    }
                }
            }

            if (!_replacedTxidList)
            {
                // No match in this write, so the indexer is given the buffer and the marker length
                // before the next write is searched.
                _mbi.SetPrefix(buffer, _intgMarkBytes.Length);
            }

            // Skips the call when the split leaves nothing, which happens when findPos equals
            // offset + count.
            if (0 != count)
                await _orgStreamToCapture.WriteAsync(buffer, offset, count);
        }

        private void SetupIdFromContext()
        {
            // The key is looked up only while no id list is cached. A value that is not a string
            // leaves _txIdList null.
            if (null == _txIdList && _context.Items.ContainsKey(FEM_ID_LIST))
            {
                _txIdList = _context.Items[FEM_ID_LIST] as string;
            }
        }

        private void WriteValrebexFrontInfo(Stream output, string idList)
        {
            byte[] bytes = _responseEncoding.GetBytes(idList);
            output.Write(bytes, 0, bytes.Length);
        }

        private async Task WriteValrebexFrontInfoAsync(Stream output, string idList)
        {
            byte[] bytes = _responseEncoding.GetBytes(idList);
            await output.WriteAsync(bytes, 0, bytes.Length);
        }

        public override async Task<int> ReadAsync(Byte[] buffer, int offset, int count, CancellationToken cancellationToken)
        {
            return await _orgStreamToCapture.ReadAsync(buffer, offset, count, cancellationToken);
        }
        
        public override void Write(Byte[] buffer, int offset, int count)
        {
            // Same steps as WriteAsync, using blocking writes on the wrapped stream.
            if (!_replacedTxidList)
            {
                _mbi.SetBuffer(buffer, offset, count);
                this.SetupIdFromContext();
                if (null == _txIdList)
                {
                    _orgStreamToCapture.Write(buffer, offset, count);
                    _replacedTxidList = true;
                    return;
                }
                else
                {
                    int findPos = _mbi.FindAndGetNextStartPos(_intgMarkBytes);
                    if (findPos != -1)
                    {
                        _orgStreamToCapture.Write(buffer, offset, findPos - offset);
                        WriteValrebexFrontInfo(_orgStreamToCapture, _txIdList);
                        count -= (findPos - offset);
                        offset = findPos;
                        _replacedTxidList = true;
                    }
                }
            }

            if (!_replacedTxidList)
            {
                _mbi.SetPrefix(buffer, _intgMarkBytes.Length);
            }

            if (0 != count)
                _orgStreamToCapture.Write(buffer, offset, count);
        }

        /// <summary>
        /// Closes the wrapped stream before running the base stream's close.
        /// </summary>
        public override void Close()
        {
            _orgStreamToCapture.Close();
            base.Close();
        }
    }
}
