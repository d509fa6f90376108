/*
 * Provides URL templates for version 1 of the server's REST API. Every template starts from _base,
 * so it keeps a {0} slot for the server address. The document and folder templates add a {3} slot
 * for the id.
 */
namespace iManage10
{
    public class V1_schema : ischema
    {
        /// <summary>
        /// {0} is left for string.Format. A template holding {3} needs at least four format
        /// arguments, or string.Format throws a FormatException.
        /// </summary>
        protected string _base
		{
			get { return ("{0}/api/v1"); }
		}
		public string me 
		{
			get { return (_base + "/users/me"); }
		}
		public string doc 
		{
			get { return (_base + "/documents/{3}"); }
		}
		public string folder 
		{
			get { return (_base + "/folders/{3}"); }
		}
		public string doc_checkout 
		{
			// Built from doc, so it expands to "{0}/api/v1/documents/{3}/checkout".
			get { return doc + "/checkout"; }
		}
		public string doc_operations 
		{
			get { return doc + "/operations"; }
		}
		public string doc_lock 
		{
			get { return doc + "/lock"; }
		}
		public string doc_versions 
		{
			get { return doc + "/versions"; }
		}
		public string doc_latest_version 
		{
			get { return doc + "/versions/latest"; }
		}
		public string doc_download 
		{
			get { return doc + "/download"; }
		}
		public string doc_file 
		{
			get { return doc + "/file"; }
		}
		public string doc_security 
		{
			get { return doc + "/security"; }
		}
		public string doc_path 
		{
			get { return doc + "/path"; }
		}
		public string doc_set_related
		{
			get { return doc + "/related-documents"; } 
		}
		public string folder_operations 
		{
			get { return folder + "/operations"; }
		}
		public string folder_security 
		{
			get { return folder + "/security"; }
		}
        public string folder_doc 
		{
			get { return folder + "/documents"; }
		}
		public string system_config 
		{
			get { return _base + "/system/config"; }
		}
		public string system_types 
		{
			// This form asks for a total and has no {3} slot. system_types_with_limit instead puts
			// the limit in {3}.
			get { return _base + "/types?total=true"; }
		}
		public string system_types_with_limit 
		{
			get { return _base + "/types?limit={3}"; }
		}
	}
}
