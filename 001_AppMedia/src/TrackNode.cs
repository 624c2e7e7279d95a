/*
 * A FolderNode whose name packs a value, an optional key and a number as value:key[number];
 * CombineParts builds that name from the parts, and the string constructor parses it back into
 * them.
 */
using System;

namespace App.Media {
    public sealed class TrackNode : FolderNode {
        private string key;
        private string value;
        private uint number;

        public TrackNode() {
        }

        /// <summary>
        /// The base name is built from the parts before the fields are set, e.g. key "b", value
        /// "a", number 2 gives "a:b[2]".
        /// </summary>
        public TrackNode( string key, string value, uint number ) :
            base( CombineParts( key, value, number ) ) {
            this.key = key;
            this.value = value;
            this.number = number;
        }

        public TrackNode( string name ) :
            base( name ) {
            if ( String.IsNullOrEmpty( name ) ) {
                return;
            }

            // The pattern is unanchored and needs a bracketed digit run: "a:b[2]" yields value
            // "a", key "b", number 2, while "a" or "a:b" fails to match and the whole name becomes
            // the key.
            var nameRegex =
                 new System.Text.RegularExpressions.Regex( @"([^:\[]+)(?::([^\[]+))?\[(\d+)\]" );
            var match = nameRegex.Match( name );
            if ( match.Success ) {
                if ( match.Groups[1].Success ) {
                    this.value = match.Groups[1].Value;
                }

                if ( match.Groups[2].Success ) {
                    this.key = match.Groups[2].Value;
                }

                if ( match.Groups[3].Success ) {
                    // Digits beyond the uint range make Convert.ToUInt32 throw OverflowException.
                    this.number = Convert.ToUInt32( match.Groups[3].Value );
                }

                return;
            }

            this.key = name;
        }

        public string Key {
            get {
                return this.key;
            }
        }

        public string Value {
            get {
                return this.value;
            }
        }

        public uint Number {
            get {
                return this.number;
            }
        }

        protected override string GenerateDefaultName() {
            return "string";
        }

        /// <summary>
        /// A number of zero adds no bracket suffix. If key is null or equals value ignoring case,
        /// only value is used; if only value is null, key is used; if both are null, the result is
        /// null.
        /// </summary>
        internal static string CombineParts( string key, string value, uint number ) {
            bool isValueNull = value == null;
            bool isKeyNull = key == null;
            bool isNumberNotSpecified = number == 0;
            bool isValueEqualToKey =
                 String.Compare( value, key,
                                 StringComparison.OrdinalIgnoreCase ) == 0;

            if ( isKeyNull && isValueNull ) {
                return null;
            }

            if ( isKeyNull || isValueEqualToKey ) {
                var numberPortion = isNumberNotSpecified ? "" : "[" + number + "]";
                return value + numberPortion;
            }

            if ( isValueNull ) {
                var numberPortion = isNumberNotSpecified ? "" : "[" + number + "]";
                return key + numberPortion;
            }

            var numberPortion2 = isNumberNotSpecified
                                 ? ""
                                 : "[" + number + "]";
            return value + ":" + key + numberPortion2;
        }
    }
}
