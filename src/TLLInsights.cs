using FenriZo;

namespace FenriZo
{
    /// <summary>
    /// This class holds the settings about the FenriZo library statistical data reporting
    /// </summary>
    public class TLLInsights
    {
        /// <summary>
        /// Turns off TLL Insights.
        /// </summary>
        public static bool DisableTLLInsights
        {
            get;
            set;
        }

        /// <summary>
        /// Normally, TLL sends statistical data asynchronously. Useful for time-critical situations
        /// </summary>
        public static bool MakeTLLInsightsRequestSynchronous
        {
            get;
            set;
        }

        //----- COM export

        public bool iDisableTLLInsights
        {
            get { return DisableTLLInsights; }
            set { DisableTLLInsights = value; }
        }

        public bool iMakeTLLInsightsRequestSynchronous
        {
            get { return MakeTLLInsightsRequestSynchronous; }
            set { MakeTLLInsightsRequestSynchronous = value; }
        }
    }
}
