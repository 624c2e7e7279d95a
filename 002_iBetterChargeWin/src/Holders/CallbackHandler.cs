namespace Holders
{
    public delegate void CallbackHandler();
}
