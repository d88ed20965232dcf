// Stand-in for the Steamworks wrapper: the player's persona name is the user name of this machine.
using System;

namespace Steamworks
{
    public static class SteamFriends
    {
        public static string GetPersonaName()
        {
            return Environment.UserName;
        }
    }
}
