/*
 * Finds the named KnownColor nearest to a given Color: the named colors from AliceBlue through
 * YellowGreen are enumerated, and the first exact RGB match is returned, or else the one with the
 * smallest summed channel difference.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
namespace ticker
{
    public static class ExtendColor
    {
        public static IEnumerable<KnownColor> NonSystemKnownColors
        {
            get
            {
                for (int i = (int)KnownColor.AliceBlue; i <= (int)KnownColor.YellowGreen; i++)
                    yield return (KnownColor)i;
            }
        }
        public static KnownColor ClosestKnownColor(this Color c)
        {
            KnownColor matchingKc = KnownColor.Black;
            float rootDiff = float.MaxValue;
            foreach (KnownColor kc in ExtendColor.NonSystemKnownColors)
            {
                Color newC = Color.FromKnownColor(kc);
                // Alpha is ignored, so (250,0,0) scored against Red's (255,0,0) gives 5. Because
                // the test below uses <=, a tie goes to the later color.
                float curRootDiff = Math.Abs(c.R - newC.R) + Math.Abs(c.G - newC.G) + Math.Abs(c.B - newC.B);
                if (curRootDiff <= rootDiff)
                {
                    rootDiff = curRootDiff;
                    matchingKc = kc;
                    if (Math.Abs(rootDiff) < 0.001)
                        return matchingKc;
                }
            }
            return matchingKc;
        }
    }
}
