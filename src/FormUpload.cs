/*
 * Builds a whole multipart/form-data body in memory and posts it with HttpWebRequest, reporting
 * upload progress as it goes. MultipartFormPost first calls GetMultipartFormData to get the body
 * as one byte array, so ContentLength is known before the request stream opens. It then writes
 * that array in 64 KiB chunks and reports the running percent after each chunk. Write encodes
 * every header, text value and boundary line as UTF-8.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace FFME
{
    /// <summary>
    /// Posts multipart/form-data: each FileParameter as a file part, any other value as a plain
    /// field, and one more field for the caller's key. The body is written in chunks so the
    /// percent written can be reported.
    /// </summary>
    public static class FormUpload
    {
        /// <summary>
        /// One file part: its bytes, the filename put in Content-Disposition, and the Content-Type
        /// put under it.
        /// </summary>
        public class FileParameter
        {
            public byte[] File { get; set; }
            public string FileName { get; set; }
            public string ContentType { get; set; }

            public FileParameter(byte[] file, string fileName, string contentType)
            {
                File = file;
                FileName = fileName;
                ContentType = contentType;
            }
        }

        /// <summary>
        /// progress must not be null, because Report is called after every chunk.
        /// </summary>
        public static HttpWebResponse MultipartFormPost(string url, string boundary, Dictionary<string, object> postParameters, string fieldName, string fieldValue, IProgress<int> progress)
        {
            byte[] formData = GetMultipartFormData(postParameters, fieldName, fieldValue, boundary);

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "multipart/form-data; boundary=" + boundary;
            // ContentLength must equal the exact byte count that follows, because buffering is
            // switched off below.
            request.ContentLength = formData.Length;
            // Without buffering, each chunk goes to the network as it is written, so the reported
            // percent follows the upload.
            request.AllowWriteStreamBuffering = false;

            using (Stream requestStream = request.GetRequestStream())
            {
                const int chunkSize = 65536;
                for (int offset = 0; offset < formData.Length; offset += chunkSize)
                {
                    int count = Math.Min(chunkSize, formData.Length - offset);
                    requestStream.Write(formData, offset, count);
                    // The multiplication is done in long, so bodies over about 21 MB do not
                    // overflow int. For example, a 150000-byte body is sent as 65536, 65536 and
                    // 18928 bytes and reports 43, 87 and 100. The body always holds at least the
                    // closing boundary, so Length is never zero.
                    progress.Report((int)((offset + count) * 100L / formData.Length));
                }
            }

            // HttpWebRequest throws a WebException from GetResponse for a non-success status,
            // instead of returning the response.
            return (HttpWebResponse)request.GetResponse();
        }

        private static byte[] GetMultipartFormData(Dictionary<string, object> postParameters, string fieldName, string fieldValue, string boundary)
        {
            // Works on a copy, so the caller's dictionary is left unchanged. The indexer replaces
            // any entry already named fieldName instead of throwing.
            var parameters = new Dictionary<string, object>(postParameters);
            parameters[fieldName] = fieldValue;

            using (MemoryStream formDataStream = new MemoryStream())
            {
                foreach (var param in parameters)
                {
                    // The as cast gives null for every value that is not a FileParameter. Such a
                    // value is written with ToString, so every value, fieldValue included, must be
                    // non-null.
                    FileParameter file = param.Value as FileParameter;
                    string header = "--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + param.Key + "\"";
                    if (file != null)
                        header += "; filename=\"" + file.FileName + "\"\r\nContent-Type: " + file.ContentType;
                    header += "\r\n\r\n";
                    Write(formDataStream, header);

                    if (file != null)
                        formDataStream.Write(file.File, 0, file.File.Length);
                    else
                        Write(formDataStream, param.Value.ToString());
                    // CRLF ends each part's content before the next boundary line.
                    Write(formDataStream, "\r\n");
                }
                // The boundary followed by "--" marks the end of the body.
                Write(formDataStream, "--" + boundary + "--\r\n");
                return formDataStream.ToArray();
            }
        }

        private static void Write(Stream stream, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
