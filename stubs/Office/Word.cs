// Stand-in for Word's object model (Microsoft.Office.Interop.Word): the application with its open
// documents, as far as the Office add-in and the host example use it.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Microsoft.Office.Interop.Word
{
    public interface _Application
    {
        Document ActiveDocument { get; }
    }

    public class Application : _Application
    {
        private readonly List<Document> _documents = new List<Document>();

        public Document ActiveDocument => _documents.LastOrDefault();

        public Document Open(string FileName)
        {
            var document = new Document(Path.GetFullPath(FileName));
            _documents.Add(document);
            return document;
        }
    }

    public class Document
    {
        internal Document(string fullName)
        {
            FullName = fullName;
        }

        public string FullName { get; }
    }
}
