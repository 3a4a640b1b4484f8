namespace IxneVia.Client.CommonUtils.SharedFramework
{
    public static class ObjectExtensions
    {
        /// <summary>
        /// The value of the object's public instance property of that name, or null when it has
        /// none (or the object is null).
        /// </summary>
        public static object GetProperty(this object i_Object, string i_Name)
        {
            return i_Object?.GetType().GetProperty(i_Name)?.GetValue(i_Object, null);
        }
    }
}
