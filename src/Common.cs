namespace DORROVIA.WHS.BusinessLogicLayer
{
    public class Common
    {
        /// <summary>
        /// Each business method fills this in: success false means message holds the exception
        /// text.
        /// </summary>
        public struct AppResultSet
        {
            public bool success;
            public string message;
        }
    }
}
