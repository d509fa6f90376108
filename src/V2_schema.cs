/*
 * Builds REST URL templates by string concatenation onto one shared base, leaving composite-format
 * placeholders {0} to {3} unfilled. Document and folder paths build on doc and folder, so every
 * subresource inherits their slots. The templates are read-only properties recomputed on each get.
 */
namespace iManage10
{
    public class V2_schema : ischema
    {
        /// <summary>
        /// Every template starts here, so {0} and {1} always come first, before the {2} library
        /// slot used by most endpoints below.
        /// </summary>
        protected string _base
        {
            get { return "{0}/api/v2/customers/{1}"; }
        }

        //User endpoints https://developers.imanage.com/apis/user
        public string me                      { get { return _base + "/libraries/{2}/users/me";} }

        //Documents endpoints https://developers.imanage.com/apis/document
        public string doc                     { get { return _base + "/libraries/{2}/documents/{3}"; } }
        public string folder                  { get { return _base + "/libraries/{2}/folders/{3}"; } }

        /// <summary>
        /// Document subresources append to doc and need all four format arguments, for example
        /// doc_lock gives {0}/api/v2/customers/{1}/libraries/{2}/documents/{3}/lock.
        /// </summary>
        public string doc_checkout            { get { return doc + "/checkout"; } }
        public string doc_operations          { get { return doc + "/operations"; } }
        public string doc_lock                { get { return doc + "/lock"; } }
        public string doc_versions            { get { return doc + "/versions"; } }
        public string doc_latest_version      { get { return doc + "/versions/latest"; } }
        public string doc_download            { get { return doc + "/download"; } }
        public string doc_file                { get { return doc + "/file"; } }
        public string doc_security            { get { return doc + "/security"; } }
        public string doc_path                { get { return doc + "/path"; } }
        public string doc_set_related         { get { return doc + "/related-documents"; } }

        /// <summary>
        /// Folder subresources likewise need {2} for the library and {3} for the folder.
        /// </summary>
        public string folder_operations       { get { return folder + "/operations"; } }
        public string folder_security         { get { return folder + "/security"; } }
        public string folder_doc              { get { return folder + "/documents"; } }

        //System endpoints https://developers.imanage.com/apis/system
        public string system_config           { get { return _base + "/system/config"; } }
        /// <summary>
        /// Both type templates end in a query string, so nothing can be appended as a path. The
        /// limited variant reuses {3} for the limit rather than an item id.
        /// </summary>
        public string system_types            { get { return _base + "/libraries/{2}/types?total=true"; } }
        public string system_types_with_limit { get { return _base + "/libraries/{2}/types?limit={3}"; } }
    }
}
