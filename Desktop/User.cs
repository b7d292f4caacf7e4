/*
 * Carries a signed-in account's id, auth token, folder id, two socket addresses and role flags,
 * and is handed to LoginDelegate handlers.
 */
using System;

namespace Desktop
{
    public delegate void LoginDelegate(User user);

    [Serializable]
    public class User
    {
        public String UserId;
        public String AuthToken;
        public String DesktopFolderId;
        public String WebSocketUrl;
        public String NotifyWebSocketUrl;
        public Boolean Employee;
        public Boolean Tester;

        /// <summary>
        /// The public parameterless constructor and public fields let serializers build and fill an
        /// instance.
        /// </summary>
        public User() {}

        public User(string userId, string authToken, string desktopFolderId, string webSocketUrl,
            string notifyWebSocketUrl, bool employee, bool tester)
        {
            this.UserId = userId;
            this.AuthToken = authToken;
            this.DesktopFolderId = desktopFolderId;
            this.WebSocketUrl = webSocketUrl;
            this.NotifyWebSocketUrl = notifyWebSocketUrl;
            this.Employee = employee;
            this.Tester = tester;
        }
   }
}
