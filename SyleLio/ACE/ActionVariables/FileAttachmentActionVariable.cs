/*
 * Turns a stored expression into a file attachment. The parser resolves the expression to text,
 * the text is Base64-decoded, and the bytes are read as a 20-byte header followed by the file
 * content, the MIME type and the file name. A failed check along the way returns null instead of a
 * wrapper. SetValue only replaces the expression, and decoding happens again on each GetValue
 * call.
 */
namespace ProtectorNet.ACE.ActionVariables
{
    using System;
    using System.IO;
    using System.Text;
    using System.Threading.Tasks;
    using ProtectorNet.ACE.Abstract;
    using ProtectorNet.ACE.ContentWrappers;

    /// <summary>
    /// File attachment action variable.
    /// </summary>
    /// <seealso cref="ProtectorNet.ACE.ActionVariables.ActionVariableBase" />
    /// <seealso cref="ProtectorNet.ACE.ActionVariables.IActionVariable&lt;System.String, ProtectorNet.ACE.ContentWrappers.FileContentWrapper&gt;" />
    public class FileAttachmentActionVariable : ActionVariableBase, IActionVariable<string, FileContentWrapper>
    {
        private readonly IVariableParser _variableParser;
        /// <summary>
        /// Unresolved text; when it is null or empty, GetValue returns null.
        /// </summary>
        private string expression;

        /// <summary>
        /// Initializes a new instance of the <see cref="FileAttachmentActionVariable"/> class.
        /// </summary>
        /// <param name="parser">Parser.</param>
        /// <param name="val">Value.</param>
        public FileAttachmentActionVariable(IVariableParser parser, string val = null)
        {
            this.expression = val;
            this._variableParser = parser;
        }

        /// <summary>
        /// Retrieves the FileContentWrapper instance of the file attachment.
        /// </summary>
        /// <param name="context">Context of the action.</param>
        /// <returns>FileContentWrapper instance.</returns>
        public async Task<FileContentWrapper> GetValue(IActionContext context)
        {
            if (string.IsNullOrEmpty(this.expression))
            {
                return null;
            }

            // Placeholders are resolved without wrapping strings; a null or empty result means
            // there is no attachment.
            string stringVal = await this._variableParser.GetExpressionAsString(context, this.expression, false);

            if (string.IsNullOrEmpty(stringVal))
            {
                return null;
            }

            // Convert.FromBase64String throws FormatException on text that is not valid Base64.
            byte[] byteVal = Convert.FromBase64String(stringVal);

            // The first eight bytes must equal a fixed marker sequence; any other prefix is not
            // read as an attachment.
            if (!(byteVal[0] == 8 && byteVal[1] == 0 && byteVal[2] == 8 && byteVal[3] == 8 && byteVal[4] == 0 && byteVal[5] == 8 && byteVal[6] == 0 && (byteVal[7] == 9)))
            {
                return null;
            }

            // Bytes 8 to 15 hold the content length as an Int64, 16 to 17 the MIME length and 18
            // to 19 the file name length as Int16, read in the machine's byte order.
            long fileSize = BitConverter.ToInt64(byteVal, 8);
            short mimeSize = BitConverter.ToInt16(byteVal, 16);
            short fileNameSize = BitConverter.ToInt16(byteVal, 18);

            // The length must match exactly: a 100-byte file with a 9-byte MIME type and an 8-byte
            // name needs 20 + 100 + 9 + 8 = 137 bytes.
            if (!(byteVal.Length == 20 + fileSize + mimeSize + fileNameSize))
            {
                return null;
            }

            byte[] fileData = new byte[fileSize];
            byte[] mimeData = new byte[mimeSize];
            byte[] fileNameData = new byte[fileNameSize];

            // The three sections follow the header back to back: content from offset 20, then the
            // MIME type, then the file name.
            for (long i = 0; i < fileSize; i++)
            {
                fileData[i] = byteVal[i + 20];
            }

            for (long i = 0; i < mimeSize; i++)
            {
                mimeData[i] = byteVal[i + 20 + fileSize];
            }

            for (long i = 0; i < fileNameSize; i++)
            {
                fileNameData[i] = byteVal[i + 20 + fileSize + mimeSize];
            }

            // MIME type and file name are read as UTF-8 text.
            string mimeName = Encoding.UTF8.GetString(mimeData);
            string fileName = Encoding.UTF8.GetString(fileNameData);

            using (MemoryStream ms = new MemoryStream(fileData))
            {
                return new FileContentWrapper(ms, fileName, mimeName);
            }
        }

        /// <summary>
        /// Sets the expression of file content.
        /// </summary>
        /// <param name="val">Expression as a string value.</param>
        public void SetValue(string val)
        {
            this.expression = val;
        }
    }
}
