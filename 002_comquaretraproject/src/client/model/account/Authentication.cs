/*
 * Data holder that pairs a user object ID with an auth provider, a user ID and a local password.
 */
using com.quaretra.project.client.model.type;

namespace com.quaretra.project.client.model.account {
    public class Authentication {
        public long userObjectID;

        public AuthProvider provider;

        public string userID;

        public string localPassword;
    }
}
