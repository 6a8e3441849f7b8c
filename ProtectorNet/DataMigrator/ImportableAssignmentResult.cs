/*
 * Gathers the error messages raised while an export model is copied onto an entity of type OT, and
 * carries that entity back to the caller. The result counts as a success only while no error has
 * been stored. The missing-reference helpers build messages that name the referenced type and the
 * owning type by their short names.
 */
using ProtectorNet.DataMigrator.Importer;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ProtectorNet.DataMigrator
{
    public class ImportableAssignmentResult<OT, IT> : IImportableAssignmentResult<OT, IT> where OT : class where IT : class, IImportableObject<OT, IT>
    {
        private readonly List<string> errors = new();

        public ImportableAssignmentResult(OT obj)
        {
            Obj = obj;
        }

        public OT Obj { get; }

        public bool Success => errors.Count == 0;

        public IEnumerable<string> Errors => errors;

        public void AddError(string error)
        {
            // Null or empty messages are dropped, so they cannot turn a successful result into a
            // failure.
            if (string.IsNullOrEmpty(error)) return;
            errors.Add(error);
        }

        public void AddMissingReferenceError<T>(int refId)
        {
            errors.Add($"Missing Reference for Type {FormatType<T>()} From {FormatType<OT>()} with identifier {refId}");
        }

        public void AddMissingReferenceError<T>(string refId)
        {
            errors.Add($"Missing Reference for Type {FormatType<T>()} From {FormatType<OT>()} with identifier {refId}");
        }

        public void AddMissingReferenceError<T>()
        {
            errors.Add($"Missing Reference for Type " + FormatType<T>() + " From " + FormatType<OT>());
        }

        /// <summary>
        /// Keeps only the text after the last dot of the type's name, for example
        /// ProtectorNet.Db.Reader becomes Reader.
        /// </summary>
        private string FormatType<T>()
        {
            return typeof(T).ToString().Split('.').Last();
        }
    }
}
