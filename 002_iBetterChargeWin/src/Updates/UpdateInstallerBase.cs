using System;
using System.IO;
using Common;

namespace iBetterChargeWin.Updates
{
    public abstract class UpdateInstallerBase
    {
        public abstract string PathToSave { get; }

        public abstract string FileNameToSave { get; }

        public abstract PublicKeyProviderBase PublicKey { get; }

        public abstract void InstallSoftware(string path);

        /// <summary>
        /// Downloads the installer at url and, only if signature (base64) verifies it against
        /// PublicKey, saves it to PathToSave and installs it. Returns whether it was installed.
        /// </summary>
        public bool Install(string url, string signature)
        {
            byte[] data;
            using (StreamReader reader = HttpUtil.In(url))
            using (MemoryStream memory = new MemoryStream())
            {
                reader.BaseStream.CopyTo(memory);
                data = memory.ToArray();
            }

            if (!this.PublicKey.Verify(data, Convert.FromBase64String(signature.Trim())))
                return false;

            string path = Path.Combine(this.PathToSave, this.FileNameToSave);
            File.WriteAllBytes(path, data);
            this.InstallSoftware(path);
            return true;
        }
    }
}
