/*
 * Stand-in for XNA's sign-in and marketplace services (Microsoft.Xna.Framework.GamerServices), which
 * MonoGame lacks: nobody is signed in, purchases are not allowed, the guide is never visible and the
 * marketplace does nothing.
 */
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.GamerServices
{
    public class GamerPrivileges
    {
        public bool AllowPurchaseContent { get { return false; } }
    }

    public class SignedInGamer
    {
        public static readonly IList<SignedInGamer> SignedInGamers = new List<SignedInGamer>().AsReadOnly();

        public GamerPrivileges Privileges = new GamerPrivileges();
        public PlayerIndex PlayerIndex;
    }

    public static class Guide
    {
        public static bool IsVisible { get { return false; } }

        public static void ShowMarketplace(PlayerIndex player)
        {
        }
    }
}
