namespace BestHTTP.Forms
{
    /// <summary>
    /// The forms usable with HTTPRequest. Multipart and Unity forms are requires an other form to sending data. 
    /// Unity forms are more reliable on various platforms then Multipart forms.
    /// </summary>
    public enum HTTPFormUsage
    {
        /// <summary>
        /// The library will decide wich form to use. If any of the HTTPRequest.FormFieldInfo has any binary data then it will use the Unity form, if there's at least one file it will use Multipart form.
        /// </summary>
        Automatic,
        /// <summary>
        /// Urlencoded form. Only works if you define no attachments or binary data.
        /// </summary>
        UrlEncoded,
        /// <summary>
        /// Multipart form. If the content created with Multipart form can be wrong on some platforms. Use it only with files, not with binary data.
        /// </summary>
        Multipart,
        /// <summary>
        /// Unity's server-tested form. Should work nice with every content.
        /// </summary>
        Unity
    }
}
