namespace IxneVia.Client.CommonUtils.SharedFramework
{
    public static class Utils
    {
        /// <summary>
        /// MD5 of the text's UTF-8 bytes as lower-case hex, the form the chat server takes a
        /// password hash in.
        /// </summary>
        public static string MD5HashUTF8(string i_Text)
        {
            return HashAlgorithmHelper.ComputeMD5Hash(i_Text, false);
        }

        /// <summary>
        /// An app's id, fixed by its author and name: the same pair always gives the same id.
        /// </summary>
        public static string CalculatePackageId(string i_Author, string i_Name)
        {
            return MD5HashUTF8((i_Author ?? string.Empty) + "\n" + (i_Name ?? string.Empty));
        }
    }
}
