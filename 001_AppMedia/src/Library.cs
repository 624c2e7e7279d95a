using System;
using System.IO;

namespace App.Media {
    /// <summary>
    /// The root record of the binary track database.
    /// </summary>
    internal class Library : Box {
        public Library() {
        }

        public override string BoxType {
            get { throw new NotImplementedException(); }
        }

        protected virtual void ReadContent(BinaryReader reader) {
            throw new NotImplementedException();
        }

        protected virtual void WriteContent(BinaryWriter writer) {
            throw new NotImplementedException();
        }
    }
}
