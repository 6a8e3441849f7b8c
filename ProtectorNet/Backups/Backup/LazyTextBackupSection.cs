/*
 * Text section whose content is produced only at save time, by calling a supplied function on a
 * supplied state object. CreateNew checks its inputs and limits the content type to SQLRaw or
 * DBDifferential, the two types BackupSection.ReadSection reopens as text. CreateBackupEntry then
 * runs the function and stores the returned string as "{ContentType}/.content".
 */
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Ionic.Zip;
using Ionic.Zlib;
using ProtectorNet.Lang;




namespace ProtectorNet.Backups.Backup
{
    public class LazyTextBackupSection<T>:TextBackupSection
    {


        private Func<T, string> expression = null;
        private object stateObj = null;



        /// <summary>
        /// Protected, so instances come only from CreateNew, which sets the state and the function.
        /// </summary>
        protected LazyTextBackupSection(BackupDocument document)
            : base(document)
        {


        }

        public override void CreateBackupEntry(ZipFile file)
        {

            this.ValidateBackup();
            if (this.stateObj == null)
                throw new InvalidOperationException("State Object is Null");

            if (this.expression == null)
                throw new InvalidOperationException("Expression is Null");

            MemoryStream ms = new MemoryStream();


            // Runs the function on a task and blocks on Wait until it ends. An exception thrown by
            // the function comes out of Wait wrapped in an AggregateException.
            Task.Factory.StartNew<byte[]>(() =>
                {
                    var statement = expression((T)this.stateObj);
                    // On .NET 7 Encoding.Default is UTF-8, so the text is stored as UTF-8 bytes,
                    // not ASCII as in TextBackupSection.
                    var dataToWrite = Encoding.Default.GetBytes(statement);
                    ms.Write(dataToWrite, 0, dataToWrite.Length);
                    return dataToWrite;
                }).Wait();

            // Rewound and left open, since the zip reads the stream at save time.
            ms.Position = 0;
            file.AddEntry(string.Format("{0}/.content", Header.ContentType), ms);

        }
        
        public override void Validate()
        {
            this.ValidationMessage = null;
            this.IsValid = true;
        }
        public static LazyTextBackupSection<T> CreateNew(BackupDocument document, BackupContentType dataType, BackupSectionOptions options, T stateObj, Func<T, string> expression)
        {
            // For a value type T the state is never null, so this check only applies to reference
            // types.
            if (stateObj == null)
                throw new ArgumentNullException("stateObj");

            if (expression == null)
                throw new ArgumentNullException("expression");

            // Must match the text case in BackupSection.ReadSection, or the archive could not be
            // reopened.
            if (dataType != BackupContentType.DBDifferential
                && dataType != BackupContentType.SQLRaw)
            {
                throw new ArgumentOutOfRangeException("Invalid Data Type");
            }

            var section = new LazyTextBackupSection<T>(document)
            {
                Header = new BackupSectionHeader(dataType, options),
                Data = null,
                stateObj = stateObj,
                expression = expression
            };

            return section;
        }
    }
}
