// Stand-in for the document-management desktop SDK: the data objects the pickers take and give back
// (type filters, actions, document profiles).
using System.Collections;
using System.Collections.Generic;

namespace iManage.Work.SessionLib
{
    /// <summary>A document as the pickers hand it back: the server's profile JSON.</summary>
    public interface IWDocumentProfile
    {
        string ProfileAsJson { get; }
    }
}

namespace iManage.Work.Tools.WPickerData
{
    /// <summary>
    /// A file picker type filter. Pattern "*" shows all documents, else it is a comma-separated list
    /// of type ids or extensions, matched case-insensitively against a document's type or extension.
    /// </summary>
    public class WOpenTypeFilter
    {
        public WOpenTypeFilter(string name, uint id, string pattern)
        {
            Name = name;
            ID = id;
            Pattern = pattern;
        }

        public string Name { get; }
        public uint ID { get; }
        public string Pattern { get; }
    }

    public class WOpenTypeFilters : List<WOpenTypeFilter>
    {
    }

    /// <summary>A type filter of the save pickers (shown, it does not change the answer).</summary>
    public class WSaveTypeFilter
    {
        public WSaveTypeFilter(string name, int id)
        {
            Name = name;
            ID = id;
        }

        public string Name { get; }
        public int ID { get; }
    }

    public class WSaveTypeFilters
    {
        internal readonly List<WSaveTypeFilter> items = new List<WSaveTypeFilter>();

        /// <summary>Takes the WSaveTypeFilter entries of the list.</summary>
        public WSaveTypeFilters(ArrayList filters)
        {
            foreach (object o in filters)
            {
                items.Add((WSaveTypeFilter)o);
            }
        }
    }

    /// <summary>A picker button: its text and the ID the caller gets back.</summary>
    public class WAction
    {
        public WAction(string name, int id)
        {
            Name = name;
            ID = id;
        }

        public string Name { get; }
        public int ID { get; }
    }

    public class WActions : List<WAction>
    {
    }
}
