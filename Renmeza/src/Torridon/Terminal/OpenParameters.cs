/*
 * Holds the two user access control callbacks and the info object passed to them. Clone copies the
 * callbacks, id and state into a new info object, which gets its own myUniqueId and no
 * lastCommand.
 */
using System;

namespace Renmeza.Torridon.Terminal
{
    public class UserAccesControlInfo
    {
        private static int uniqueCounter = 0;

        public volatile UserAccesControlState userAccesControlState;

        public string lastCommand { get; internal set; }

        /// <summary>
        /// Taken from a static counter at construction, so instances get 0, 1, 2 in creation order.
        /// </summary>
        public int myUniqueId = (uniqueCounter++);
        public volatile String id = "";
    }

    public class OpenParameters
    {
        public UserAccesControlInfo UserAccesControlInfo { get { return userAccesControlInfo; } }

        public Func<UserAccesControlInfo, UserAccesControlInfo> userAccesControlNeededCallback;
        public Func<UserAccesControlInfo, UserAccesControlInfo> userAccesControlClearedCallback;

        public OpenParameters Clone()
        {
            OpenParameters ret = new OpenParameters();

            ret.userAccesControlClearedCallback = userAccesControlClearedCallback;
            ret.userAccesControlNeededCallback = userAccesControlNeededCallback;

            ret.userAccesControlInfo.id = this.userAccesControlInfo.id;

            ret.userAccesControlInfo.userAccesControlState = this.userAccesControlInfo.userAccesControlState;

            return ret;
        }

        readonly UserAccesControlInfo userAccesControlInfo = new UserAccesControlInfo();
    }
}
