namespace iManage10
{
    /// <summary>
    /// URL templates of one REST API version, filled with string.Format: {0} server URL, {1} customer id,
    /// {2} library id, {3} document id, folder id or limit.
    /// </summary>
    public interface ischema
    {
        string me { get; }
        string doc { get; }
        string folder { get; }
        string doc_checkout { get; }
        string doc_operations { get; }
        string doc_lock { get; }
        string doc_versions { get; }
        string doc_latest_version { get; }
        string doc_download { get; }
        string doc_file { get; }
        string doc_security { get; }
        string doc_path { get; }
        string doc_set_related { get; }
        string folder_operations { get; }
        string folder_security { get; }
        string folder_doc { get; }
        string system_config { get; }
        string system_types { get; }
        string system_types_with_limit { get; }
    }
}
