namespace SyraRia.QLAccountDS
{
    /// <summary>
    /// This interface defines the methods necessary for InterProcess communications.
    /// </summary>
    public interface IIPCTransceiver
    {
        /// <summary>
        /// This method intializes the ipc communicator and it should be called by the server application.
        /// </summary>
        /// <param name="strURI">Name of the IPC channel and remote object.</param>
        void StartTransceiver(string strURI);

        /// <summary>
        /// This method flushes the ipc communicator and its resources.
        /// </summary>
        void StopTransceiver();

        /// <summary>
        /// This method adds a QL profile to the cache.
        /// </summary>
        /// <param name="objQLAccountProfile">Profile to be cached.</param>
        void AddQLAccountProfile(CQLAccountProfile objQLAccountProfile);

        /// <summary>
        /// This method obtains the cached profile but the profile is not removed from the cache.
        /// </summary>
        /// <param name="strObjectName">Name of the remote object; the URI is ipc://&lt;object name&gt;/&lt;object name&gt;.</param>
        /// <param name="strWebsiteName">Website which is added in quick login.</param>
        /// <param name="objProfile_out">cached profile of the given website.</param>
        /// <returns>true is successfull.</returns>
        bool GetQLAccountProfile(string strObjectName, string strWebsiteName, out CQLAccountProfile objProfile_out);

        /// <summary>
        /// This method obtains the count of cached profiles.
        /// </summary>
        /// <param name="strObjectName">Name of the remote object; the URI is ipc://&lt;object name&gt;/&lt;object name&gt;.</param>
        /// <returns>count of cached profiles.</returns>
        int GetQLAccountProfileCount(string strObjectName);
        
        /// <summary>
        /// This method obtains the cached profile and the profile is removed from the cache.
        /// </summary>
        /// <param name="strObjectName">Name of the remote object; the URI is ipc://&lt;object name&gt;/&lt;object name&gt;.</param>
        /// <param name="strWebsiteName">Website which is added in quick login.</param>
        /// <param name="iTimeOut">Seconds for the profile to be considered stale.</param>
        /// <param name="objProfile_out">The exctracted profile.</param>
        /// <returns>true is successful.</returns>
        bool ExtractQLAccountProfile(string strObjectName, string strWebsiteName, int iTimeOut, out CQLAccountProfile objProfile_out);
    }
}
