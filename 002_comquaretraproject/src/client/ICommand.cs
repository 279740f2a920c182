/*
 * Base for client commands. Its static constructor caches the shared Client instance and registers
 * listeners that copy server-pushed values into Client's static fields. It runs once, when any
 * ICommand member is first used, so the listeners exist only from then on.
 */
using System;

namespace com.quaretra.project.client {
    public abstract class ICommand {
        protected static Client client;
        /// <summary>
        /// These are read through on every access, so a token replaced by refreshAccessToken is
        /// seen right away.
        /// </summary>
        protected static long? userObjectID { get { return Client.userObjectID; } }
        protected static string accessToken { get { return Client.accessToken; } }

        static ICommand() {
            client = Client.instance;

            Client.registInvokeListener("refreshAccessToken", args => {
                Client.accessToken = (string)args[0];
            });

            Client.registInvokeListener("sendCardPackInPostBox", args => {
                Client.isNewMessage = true;
            });

            Client.registInvokeListener("exceedMaxCardInventory", args => {

            });

            Client.registInvokeListener("comebackAttendanceAvailable", args => {
                Client.isComebackAttendance = true;
            });

            Client.registInvokeListener("diamondStatus", args => {
                // args[0] goes to diamondPaid and args[1] to diamondFree.
                Client.diamondPaid = Convert.ToInt32(args[0]);
                Client.diamondFree = Convert.ToInt32(args[1]);
            });
        }
    }
}
