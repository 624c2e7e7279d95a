#pragma warning disable 1591

namespace WelteVio
{
    /// <summary>
    /// Model and colour of a connected device
    /// </summary>
    public enum DeviceModelType
    {
        /// <summary>
        /// Members take their values from their position, starting at 0, so None is also the
        /// default of an unset field, and inserting a member renumbers every later one.
        /// </summary>
        None,                                     // unknown model
        iPad,                                     // initial apple pad
        /// <summary>
        /// Each colour is a separate member, so a test for one generation must name every colour of
        /// it.
        /// </summary>
        iPad2Black,                               // second gen pad (black)
        iPad2White,                               // second gen pad (white)
        iPad3Black,                               // third gen pad (black)
        iPad3White,                               // third gen pad (white)
        iPad4Black,                               // fourth gen pad (black)
        iPad4White,                               // fourth gen pad (white)
        iPadMiniBlack,                            // initial apple pad mini (black)
        iPadMiniWhite,                            // initial apple pad mini (white)
        iPhone1,                                  // iPhone 1
        iPhone3G,                                 // iPhone 3G
        iPhone3GS,                                // iPhone 3G S
        iPhone4Black,                             // iPhone 4, black
        iPhone4White,                             // iPhone 4, white
        iPhone4SBlack,                            // iPhone 4S, black
        iPhone4SWhite,                            // iPhone 4S, white
        iPhone5Black,                             // iPhone 5, black
        iPhone5White,                             // iPhone 5, white
        iPod1,                                    // iPod 1
        iPod2,                                    // iPod 2
        iPod3,                                    // iPod 3
        iPod4Black,                               // iPod 4, black
        iPod4White,                               // iPod 4, white
        /// <summary>
        /// The six iPod 5 colours run from 24 for black to 29 for blue.
        /// </summary>
        iPod5Black,                               // iPod 5, black
        iPod5Red,                                 // iPod 5, red
        iPod5Pink,                                // iPod 5, pink
        iPod5Yellow,                              // iPod 5, yellow
        iPod5Silver,                              // iPod 5, silver
        iPod5Blue,                                // iPod 5, blue
    }
}
