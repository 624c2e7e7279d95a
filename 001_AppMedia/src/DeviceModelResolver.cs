/*
 * Maps a device's identifying strings to a DeviceModelType value through three fallback stages,
 * and the first stage that matches decides the result. ResolveModel first looks modelCode up in a
 * lazily built table of 165 keys. It then looks productType up in a second lazily built table of
 * 21 keys, refining some results by searching deviceColor. Finally it tests productType for three
 * fixed substrings. Both tables live in the shared static fields KeyIndexMaps.ModelCodeMap and
 * KeyIndexMaps.ProductTypeMap, are built on the first call that needs them and are reused
 * afterwards. If no stage matches, the result is DeviceModelType.None.
 */
namespace App.Media
{
    using WelteVio;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Holds no state of its own; the lookup tables it fills sit in KeyIndexMaps, so any other code
    /// reading or writing those fields shares them with this class.
    /// </summary>
    public static class DeviceModelResolver
    {
        /// <summary>
        /// A later stage runs only when the one before it returned nothing. A model code found in
        /// the first table always decides the result, because its switch returns for every index
        /// from 0 through 164. Likewise a product type found in the second table always decides it,
        /// because that switch covers every index from 0 through 20. So the substring stage is
        /// reached only when productType is not a key of the second table, or when productType or
        /// deviceColor is null or empty. Any argument may be null.
        /// </summary>
        public static DeviceModelType ResolveModel(string productType, string modelCode, string deviceColor)
        {
            // Shared by both lookup stages; the product-type TryGetValue overwrites whatever the
            // model-code lookup left in it.
            int index;
            // A null or empty modelCode skips the first stage entirely, which also keeps a null
            // key away from TryGetValue, since Dictionary throws ArgumentNullException for a null
            // key.
            if (!string.IsNullOrEmpty(modelCode) && (modelCode != null))
            {
                // The table is built only while the shared field is still null; once it is
                // assigned, later calls go straight to the lookup.
                if (KeyIndexMaps.ModelCodeMap == null)
                {
                    // Capacity 0xa5 is 165, exactly the number of entries added below (values 0
                    // through 0xa4), so the dictionary does not grow while it is filled.
                    // Dictionary.Add throws ArgumentException if two of these StringTable strings
                    // are equal, and in that case the field stays null.
                    Dictionary<string, int> dictionary = new Dictionary<string, int>(0xa5);
                    // Keys are the strings StringTable.Get returns for numbers 7167 upward in
                    // steps of 11, and values count up from 0 in insertion order, which is the
                    // order the switch below relies on. Inserting or removing an entry shifts
                    // every later value, and so changes the model its key resolves to unless the
                    // case labels are shifted as well.
                    dictionary.Add(StringTable.Get(7167), 0);
                    dictionary.Add(StringTable.Get(7178), 1);
                    dictionary.Add(StringTable.Get(7189), 2);
                    dictionary.Add(StringTable.Get(7200), 3);
                    dictionary.Add(StringTable.Get(7211), 4);
                    dictionary.Add(StringTable.Get(7222), 5);
                    dictionary.Add(StringTable.Get(7233), 6);
                    dictionary.Add(StringTable.Get(7244), 7);
                    dictionary.Add(StringTable.Get(7255), 8);
                    dictionary.Add(StringTable.Get(7266), 9);
                    dictionary.Add(StringTable.Get(7277), 10);
                    dictionary.Add(StringTable.Get(7288), 11);
                    dictionary.Add(StringTable.Get(7299), 12);
                    dictionary.Add(StringTable.Get(7310), 13);
                    dictionary.Add(StringTable.Get(7321), 14);
                    dictionary.Add(StringTable.Get(7332), 15);
                    // Values written in hex (0x10 is 16) and in decimal (20) form one unbroken
                    // sequence; the notation carries no meaning of its own.
                    dictionary.Add(StringTable.Get(7343), 0x10);
                    dictionary.Add(StringTable.Get(7354), 0x11);
                    dictionary.Add(StringTable.Get(7365), 0x12);
                    dictionary.Add(StringTable.Get(7376), 0x13);
                    dictionary.Add(StringTable.Get(7387), 20);
                    dictionary.Add(StringTable.Get(7398), 0x15);
                    dictionary.Add(StringTable.Get(7409), 0x16);
                    dictionary.Add(StringTable.Get(7420), 0x17);
                    dictionary.Add(StringTable.Get(7431), 0x18);
                    dictionary.Add(StringTable.Get(7442), 0x19);
                    dictionary.Add(StringTable.Get(7453), 0x1a);
                    dictionary.Add(StringTable.Get(7464), 0x1b);
                    dictionary.Add(StringTable.Get(7475), 0x1c);
                    dictionary.Add(StringTable.Get(7486), 0x1d);
                    dictionary.Add(StringTable.Get(7497), 30);
                    dictionary.Add(StringTable.Get(7508), 0x1f);
                    dictionary.Add(StringTable.Get(7519), 0x20);
                    dictionary.Add(StringTable.Get(7530), 0x21);
                    dictionary.Add(StringTable.Get(7541), 0x22);
                    dictionary.Add(StringTable.Get(7552), 0x23);
                    dictionary.Add(StringTable.Get(7563), 0x24);
                    dictionary.Add(StringTable.Get(7574), 0x25);
                    dictionary.Add(StringTable.Get(7585), 0x26);
                    dictionary.Add(StringTable.Get(7596), 0x27);
                    dictionary.Add(StringTable.Get(7607), 40);
                    dictionary.Add(StringTable.Get(7618), 0x29);
                    dictionary.Add(StringTable.Get(7629), 0x2a);
                    dictionary.Add(StringTable.Get(7640), 0x2b);
                    dictionary.Add(StringTable.Get(7651), 0x2c);
                    dictionary.Add(StringTable.Get(7662), 0x2d);
                    dictionary.Add(StringTable.Get(7673), 0x2e);
                    dictionary.Add(StringTable.Get(7684), 0x2f);
                    dictionary.Add(StringTable.Get(7695), 0x30);
                    dictionary.Add(StringTable.Get(7706), 0x31);
                    dictionary.Add(StringTable.Get(7717), 50);
                    dictionary.Add(StringTable.Get(7728), 0x33);
                    dictionary.Add(StringTable.Get(7739), 0x34);
                    dictionary.Add(StringTable.Get(7750), 0x35);
                    dictionary.Add(StringTable.Get(7761), 0x36);
                    dictionary.Add(StringTable.Get(7772), 0x37);
                    dictionary.Add(StringTable.Get(7783), 0x38);
                    dictionary.Add(StringTable.Get(7794), 0x39);
                    dictionary.Add(StringTable.Get(7805), 0x3a);
                    dictionary.Add(StringTable.Get(7816), 0x3b);
                    dictionary.Add(StringTable.Get(7827), 60);
                    dictionary.Add(StringTable.Get(7838), 0x3d);
                    dictionary.Add(StringTable.Get(7849), 0x3e);
                    dictionary.Add(StringTable.Get(7860), 0x3f);
                    dictionary.Add(StringTable.Get(7871), 0x40);
                    dictionary.Add(StringTable.Get(7882), 0x41);
                    dictionary.Add(StringTable.Get(7893), 0x42);
                    dictionary.Add(StringTable.Get(7904), 0x43);
                    dictionary.Add(StringTable.Get(7915), 0x44);
                    dictionary.Add(StringTable.Get(7926), 0x45);
                    dictionary.Add(StringTable.Get(7937), 70);
                    dictionary.Add(StringTable.Get(7948), 0x47);
                    dictionary.Add(StringTable.Get(7959), 0x48);
                    dictionary.Add(StringTable.Get(7970), 0x49);
                    dictionary.Add(StringTable.Get(7981), 0x4a);
                    dictionary.Add(StringTable.Get(7992), 0x4b);
                    dictionary.Add(StringTable.Get(8003), 0x4c);
                    dictionary.Add(StringTable.Get(8014), 0x4d);
                    dictionary.Add(StringTable.Get(8025), 0x4e);
                    dictionary.Add(StringTable.Get(8036), 0x4f);
                    dictionary.Add(StringTable.Get(8047), 80);
                    dictionary.Add(StringTable.Get(8058), 0x51);
                    dictionary.Add(StringTable.Get(8069), 0x52);
                    dictionary.Add(StringTable.Get(8080), 0x53);
                    dictionary.Add(StringTable.Get(8091), 0x54);
                    dictionary.Add(StringTable.Get(8102), 0x55);
                    dictionary.Add(StringTable.Get(8113), 0x56);
                    dictionary.Add(StringTable.Get(8124), 0x57);
                    dictionary.Add(StringTable.Get(8135), 0x58);
                    dictionary.Add(StringTable.Get(8146), 0x59);
                    dictionary.Add(StringTable.Get(8157), 90);
                    dictionary.Add(StringTable.Get(8168), 0x5b);
                    dictionary.Add(StringTable.Get(8179), 0x5c);
                    dictionary.Add(StringTable.Get(8190), 0x5d);
                    dictionary.Add(StringTable.Get(8201), 0x5e);
                    dictionary.Add(StringTable.Get(8212), 0x5f);
                    dictionary.Add(StringTable.Get(8223), 0x60);
                    dictionary.Add(StringTable.Get(8234), 0x61);
                    dictionary.Add(StringTable.Get(8245), 0x62);
                    dictionary.Add(StringTable.Get(8256), 0x63);
                    dictionary.Add(StringTable.Get(8267), 100);
                    dictionary.Add(StringTable.Get(8278), 0x65);
                    dictionary.Add(StringTable.Get(8289), 0x66);
                    dictionary.Add(StringTable.Get(8300), 0x67);
                    dictionary.Add(StringTable.Get(8311), 0x68);
                    dictionary.Add(StringTable.Get(8322), 0x69);
                    dictionary.Add(StringTable.Get(8333), 0x6a);
                    dictionary.Add(StringTable.Get(8344), 0x6b);
                    dictionary.Add(StringTable.Get(8355), 0x6c);
                    dictionary.Add(StringTable.Get(8366), 0x6d);
                    dictionary.Add(StringTable.Get(8377), 110);
                    dictionary.Add(StringTable.Get(8388), 0x6f);
                    dictionary.Add(StringTable.Get(8399), 0x70);
                    dictionary.Add(StringTable.Get(8410), 0x71);
                    dictionary.Add(StringTable.Get(8421), 0x72);
                    dictionary.Add(StringTable.Get(8432), 0x73);
                    dictionary.Add(StringTable.Get(8443), 0x74);
                    dictionary.Add(StringTable.Get(8454), 0x75);
                    dictionary.Add(StringTable.Get(8465), 0x76);
                    dictionary.Add(StringTable.Get(8476), 0x77);
                    dictionary.Add(StringTable.Get(8487), 120);
                    dictionary.Add(StringTable.Get(8498), 0x79);
                    dictionary.Add(StringTable.Get(8509), 0x7a);
                    dictionary.Add(StringTable.Get(8520), 0x7b);
                    dictionary.Add(StringTable.Get(8531), 0x7c);
                    dictionary.Add(StringTable.Get(8542), 0x7d);
                    dictionary.Add(StringTable.Get(8553), 0x7e);
                    dictionary.Add(StringTable.Get(8564), 0x7f);
                    dictionary.Add(StringTable.Get(8575), 0x80);
                    dictionary.Add(StringTable.Get(8586), 0x81);
                    dictionary.Add(StringTable.Get(8597), 130);
                    dictionary.Add(StringTable.Get(8608), 0x83);
                    dictionary.Add(StringTable.Get(8619), 0x84);
                    dictionary.Add(StringTable.Get(8630), 0x85);
                    dictionary.Add(StringTable.Get(8641), 0x86);
                    dictionary.Add(StringTable.Get(8652), 0x87);
                    dictionary.Add(StringTable.Get(8663), 0x88);
                    dictionary.Add(StringTable.Get(8674), 0x89);
                    dictionary.Add(StringTable.Get(8685), 0x8a);
                    dictionary.Add(StringTable.Get(8696), 0x8b);
                    dictionary.Add(StringTable.Get(8707), 140);
                    dictionary.Add(StringTable.Get(8718), 0x8d);
                    dictionary.Add(StringTable.Get(8729), 0x8e);
                    dictionary.Add(StringTable.Get(8740), 0x8f);
                    dictionary.Add(StringTable.Get(8751), 0x90);
                    dictionary.Add(StringTable.Get(8762), 0x91);
                    dictionary.Add(StringTable.Get(8773), 0x92);
                    dictionary.Add(StringTable.Get(8784), 0x93);
                    dictionary.Add(StringTable.Get(8795), 0x94);
                    dictionary.Add(StringTable.Get(8806), 0x95);
                    dictionary.Add(StringTable.Get(8817), 150);
                    dictionary.Add(StringTable.Get(8828), 0x97);
                    dictionary.Add(StringTable.Get(8839), 0x98);
                    dictionary.Add(StringTable.Get(8850), 0x99);
                    dictionary.Add(StringTable.Get(8861), 0x9a);
                    dictionary.Add(StringTable.Get(8872), 0x9b);
                    dictionary.Add(StringTable.Get(8883), 0x9c);
                    dictionary.Add(StringTable.Get(8894), 0x9d);
                    dictionary.Add(StringTable.Get(8905), 0x9e);
                    dictionary.Add(StringTable.Get(8916), 0x9f);
                    dictionary.Add(StringTable.Get(8927), 160);
                    dictionary.Add(StringTable.Get(8938), 0xa1);
                    dictionary.Add(StringTable.Get(8949), 0xa2);
                    dictionary.Add(StringTable.Get(8960), 0xa3);
                    dictionary.Add(StringTable.Get(8971), 0xa4);
                    // The field is assigned only after all 165 entries are in, so a failed build
                    // leaves it null and the next call starts the build again.
                    KeyIndexMaps.ModelCodeMap = dictionary;
                }
                // An unknown model code is not an error here. It drops to the product-type stage
                // with index holding no meaning.
                if (KeyIndexMaps.ModelCodeMap.TryGetValue(modelCode, out index))
                {
                    // The case labels form contiguous ranges that each return one model, and
                    // together they cover 0 through 164 with no gap. For example, a key stored
                    // with value 0x2c (44) falls in the 44 to 55 range and returns iPad4Black,
                    // while 0x43 (67) falls in 56 to 67 and returns iPad4White.
                    switch (index)
                    {
                        case 0:
                        case 1:
                        case 2:
                        case 3:
                        case 4:
                        case 5:
                            return DeviceModelType.iPad;

                        case 6:
                        case 7:
                        case 8:
                        case 9:
                        case 10:
                        case 11:
                        case 12:
                        case 13:
                        case 14:
                        case 15:
                            // Indexes 6 through 25 all give iPad2Black, split between this group
                            // and the next one.
                            return DeviceModelType.iPad2Black;

                        case 0x10:
                        case 0x11:
                        case 0x12:
                        case 0x13:
                        case 20:
                        case 0x15:
                        case 0x16:
                        case 0x17:
                        case 0x18:
                        case 0x19:
                            return DeviceModelType.iPad2Black;

                        // From 26 (0x1a) on, neighbouring groups pair Black and White results of
                        // one name: 26 to 34 give iPad3Black and 35 to 43 give iPad3White.
                        case 0x1a:
                        case 0x1b:
                        case 0x1c:
                        case 0x1d:
                        case 30:
                        case 0x1f:
                        case 0x20:
                        case 0x21:
                        case 0x22:
                            return DeviceModelType.iPad3Black;

                        case 0x23:
                        case 0x24:
                        case 0x25:
                        case 0x26:
                        case 0x27:
                        case 40:
                        case 0x29:
                        case 0x2a:
                        case 0x2b:
                            return DeviceModelType.iPad3White;

                        case 0x2c:
                        case 0x2d:
                        case 0x2e:
                        case 0x2f:
                        case 0x30:
                        case 0x31:
                        case 50:
                        case 0x33:
                        case 0x34:
                        case 0x35:
                        case 0x36:
                        case 0x37:
                            return DeviceModelType.iPad4Black;

                        case 0x38:
                        case 0x39:
                        case 0x3a:
                        case 0x3b:
                        case 60:
                        case 0x3d:
                        case 0x3e:
                        case 0x3f:
                        case 0x40:
                        case 0x41:
                        case 0x42:
                        case 0x43:
                            return DeviceModelType.iPad4White;

                        case 0x44:
                        case 0x45:
                        case 70:
                        case 0x47:
                        case 0x48:
                        case 0x49:
                        case 0x4a:
                        case 0x4b:
                        case 0x4c:
                        case 0x4d:
                        case 0x4e:
                        case 0x4f:
                            return DeviceModelType.iPadMiniBlack;

                        case 80:
                        case 0x51:
                        case 0x52:
                        case 0x53:
                        case 0x54:
                        case 0x55:
                        case 0x56:
                        case 0x57:
                        case 0x58:
                        case 0x59:
                        case 90:
                        case 0x5b:
                            return DeviceModelType.iPadMiniWhite;

                        // Indexes 92 to 94 form the first three-key group; the groups for the
                        // iPhone results that follow hold between three and twelve keys each.
                        case 0x5c:
                        case 0x5d:
                        case 0x5e:
                            return DeviceModelType.iPhone1;

                        // Indexes 95 through 102 all give iPhone3G, split between this group and
                        // the next one.
                        case 0x5f:
                        case 0x60:
                        case 0x61:
                            return DeviceModelType.iPhone3G;

                        case 0x62:
                        case 0x63:
                        case 100:
                        case 0x65:
                        case 0x66:
                            return DeviceModelType.iPhone3G;

                        case 0x67:
                        case 0x68:
                        case 0x69:
                        case 0x6a:
                        case 0x6b:
                        case 0x6c:
                        case 0x6d:
                        case 110:
                        case 0x6f:
                            return DeviceModelType.iPhone4Black;

                        case 0x70:
                        case 0x71:
                        case 0x72:
                        case 0x73:
                        case 0x74:
                        case 0x75:
                        case 0x76:
                        case 0x77:
                        case 120:
                            return DeviceModelType.iPhone4White;

                        case 0x79:
                        case 0x7a:
                        case 0x7b:
                        case 0x7c:
                        case 0x7d:
                        case 0x7e:
                        case 0x7f:
                        case 0x80:
                        case 0x81:
                        case 130:
                        case 0x83:
                        case 0x84:
                            return DeviceModelType.iPhone4SBlack;

                        case 0x85:
                        case 0x86:
                        case 0x87:
                        case 0x88:
                        case 0x89:
                        case 0x8a:
                        case 0x8b:
                        case 140:
                        case 0x8d:
                        case 0x8e:
                        case 0x8f:
                        case 0x90:
                            return DeviceModelType.iPhone4SWhite;

                        // Indexes 145 through 152 all give iPod4Black, again split over two
                        // groups.
                        case 0x91:
                        case 0x92:
                        case 0x93:
                        case 0x94:
                            return DeviceModelType.iPod4Black;

                        case 0x95:
                        case 150:
                        case 0x97:
                        case 0x98:
                            return DeviceModelType.iPod4Black;

                        // From 153 to 164, each iPod5 result owns exactly two consecutive indexes;
                        // for example, 0x9b (155) and 0x9c (156) both give iPod5Blue.
                        case 0x99:
                        case 0x9a:
                            return DeviceModelType.iPod5Black;

                        case 0x9b:
                        case 0x9c:
                            return DeviceModelType.iPod5Blue;

                        case 0x9d:
                        case 0x9e:
                            return DeviceModelType.iPod5Yellow;

                        case 0x9f:
                        case 160:
                            return DeviceModelType.iPod5Pink;

                        case 0xa1:
                        case 0xa2:
                            return DeviceModelType.iPod5Silver;

                        // 0xa4 (164) is the last value added to the table, so this group closes
                        // the switch. An index with no case label leaves the switch without
                        // returning and moves on to the product-type stage.
                        case 0xa3:
                        case 0xa4:
                            return DeviceModelType.iPod5Red;
                    }
                }
            }
            // The second stage needs both productType and deviceColor to be non-empty, even for
            // product indexes whose result ignores the color. For example, a product type stored
            // with value 0 but an empty deviceColor skips this stage and goes to the substring
            // checks. The non-empty test also keeps deviceColor non-null for the Contains and
            // ToLowerInvariant calls below.
            if ((!string.IsNullOrEmpty(productType) && !string.IsNullOrEmpty(deviceColor)) && (productType != null))
            {
                // Built the same way as the model-code table: once, on first need, then reused
                // through the shared field.
                if (KeyIndexMaps.ProductTypeMap == null)
                {
                    // Capacity 0x15 is 21, matching the entries 0 through 20 added below; as with
                    // the first table, a duplicate key string makes Add throw before the field is
                    // assigned.
                    Dictionary<string, int> dictionary2 = new Dictionary<string, int>(0x15);
                    dictionary2.Add(StringTable.Get(8982), 0);
                    dictionary2.Add(StringTable.Get(8997), 1);
                    dictionary2.Add(StringTable.Get(9012), 2);
                    dictionary2.Add(StringTable.Get(9027), 3);
                    dictionary2.Add(StringTable.Get(9042), 4);
                    dictionary2.Add(StringTable.Get(9057), 5);
                    dictionary2.Add(StringTable.Get(9072), 6);
                    dictionary2.Add(StringTable.Get(9087), 7);
                    dictionary2.Add(StringTable.Get(9102), 8);
                    dictionary2.Add(StringTable.Get(9117), 9);
                    dictionary2.Add(StringTable.Get(9132), 10);
                    dictionary2.Add(StringTable.Get(9151), 11);
                    dictionary2.Add(StringTable.Get(9170), 12);
                    dictionary2.Add(StringTable.Get(9189), 13);
                    dictionary2.Add(StringTable.Get(9208), 14);
                    dictionary2.Add(StringTable.Get(9227), 15);
                    dictionary2.Add(StringTable.Get(9246), 0x10);
                    dictionary2.Add(StringTable.Get(9265), 0x11);
                    dictionary2.Add(StringTable.Get(9284), 0x12);
                    dictionary2.Add(StringTable.Get(9299), 0x13);
                    dictionary2.Add(StringTable.Get(9314), 20);
                    KeyIndexMaps.ProductTypeMap = dictionary2;
                }
                // A productType missing from this table is not an error either; the method moves
                // on to the substring checks.
                if (KeyIndexMaps.ProductTypeMap.TryGetValue(productType, out index))
                {
                    // Every index from 0 through 20 returns here. Results that depend on color
                    // test deviceColor for the single StringTable.Get(9329) string: a match picks
                    // the Black variant and anything else the White one.
                    switch (index)
                    {
                        case 0:
                        case 1:
                            return DeviceModelType.iPad;

                        // Contains does an ordinal, case-sensitive search of deviceColor as given.
                        // Indexes 2 through 8 give iPad2Black when that string occurs in
                        // deviceColor, otherwise iPad2White.
                        case 2:
                        case 3:
                        case 4:
                        case 5:
                        case 6:
                        case 7:
                        case 8:
                            if (deviceColor.Contains(StringTable.Get(9329)))
                            {
                                return DeviceModelType.iPad2Black;
                            }
                            return DeviceModelType.iPad2White;

                        // Here deviceColor is lowercased with ToLowerInvariant before the search,
                        // so capital letters in deviceColor do not stop a match. IndexOf(string)
                        // compares using the current culture, while Contains compares ordinally.
                        // IndexOf returns -1 when the string is absent, so <= -1 means not found
                        // and gives iPadMiniWhite, and any position from 0 upward gives
                        // iPadMiniBlack.
                        case 9:
                            if (deviceColor.ToLowerInvariant().IndexOf(StringTable.Get(9329)) <= -1)
                            {
                                return DeviceModelType.iPadMiniWhite;
                            }
                            return DeviceModelType.iPadMiniBlack;

                        // Indexes 10 to 12 and 18 to 20 return a fixed model and never read
                        // deviceColor, even though this stage still required it to be non-empty.
                        case 10:
                            return DeviceModelType.iPhone1;

                        case 11:
                            return DeviceModelType.iPhone3G;

                        case 12:
                            return DeviceModelType.iPhone3GS;

                        case 13:
                            if (deviceColor.Contains(StringTable.Get(9329)))
                            {
                                return DeviceModelType.iPhone4Black;
                            }
                            return DeviceModelType.iPhone4White;

                        // Index 14 runs the same test as index 13 and returns the same pair of
                        // models.
                        case 14:
                            if (deviceColor.Contains(StringTable.Get(9329)))
                            {
                                return DeviceModelType.iPhone4Black;
                            }
                            return DeviceModelType.iPhone4White;

                        // Index 15 is the only product-type entry that can yield an iPhone4S
                        // result.
                        case 15:
                            if (deviceColor.Contains(StringTable.Get(9329)))
                            {
                                return DeviceModelType.iPhone4SBlack;
                            }
                            return DeviceModelType.iPhone4SWhite;

                        // Indexes 16 and 17 use the same lowercased IndexOf test as index 9: not
                        // found gives iPhone5White, and found gives iPhone5Black.
                        case 0x10:
                        case 0x11:
                            if (deviceColor.ToLowerInvariant().IndexOf(StringTable.Get(9329)) <= -1)
                            {
                                return DeviceModelType.iPhone5White;
                            }
                            return DeviceModelType.iPhone5Black;

                        case 0x12:
                            return DeviceModelType.iPod1;

                        case 0x13:
                            return DeviceModelType.iPod2;

                        case 20:
                            return DeviceModelType.iPod3;
                    }
                }
            }
            // Third stage: productType is lowercased and searched for three StringTable strings in
            // turn, and the first one found wins. So a productType containing both the 9340 and
            // the 9349 strings gives iPad4Black. deviceColor and modelCode play no part here, and
            // the null test before each search keeps ToLowerInvariant from being called on null.
            if ((productType != null) && (productType.ToLowerInvariant().IndexOf(StringTable.Get(9340)) > -1))
            {
                return DeviceModelType.iPad4Black;
            }
            // Reached only when the 9340 string did not occur in productType.
            if ((productType != null) && (productType.ToLowerInvariant().IndexOf(StringTable.Get(9349)) > -1))
            {
                return DeviceModelType.iPhone5Black;
            }
            // Last substring check; it can match only when neither earlier string occurred.
            if ((productType != null) && (productType.ToLowerInvariant().IndexOf(StringTable.Get(9362)) > -1))
            {
                return DeviceModelType.iPod5Black;
            }
            // Returned when no stage matched, for example when all three arguments are null.
            return DeviceModelType.None;
        }
    }
}
