/*
 * Adapts one already-open stream to TagLib's file abstraction so tags can be read from and written
 * to it without a file on disk.
 */
namespace App.Media {
    using System.IO;

    public sealed class StreamFileAbstraction : TagLib.File.IFileAbstraction {
        private string name;
        private Stream stream;

        public StreamFileAbstraction(string name, Stream stream) {
            this.name = name;
            this.stream = stream;
        }

        public string Name {
            get {
                return name;
            }
        }

        public System.IO.Stream ReadStream {
            get {
                return stream;
            }
        }

        public System.IO.Stream WriteStream {
            get {
                return stream;
            }
        }

        /// <summary>
        /// Left empty so TagLib never closes the stream, and the caller keeps ownership and must
        /// dispose it.
        /// </summary>
        public void CloseStream(System.IO.Stream stream) {
        }
    }
}
