/*
 * Supplies a fixed public-key string to the update framework through PublicKeyString.
 */
namespace iBetterChargeWin.Updates
{
    internal sealed class UpdatePublicKey : PublicKeyProviderBase
    {
        public override string PublicKeyString { get { return "PUBLIC_KEY_PLACEHOLDER"; } }
    }
}
