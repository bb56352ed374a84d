/*
 * Declares the callback signature for handlers taking a sender and PreviewFrameEventArgs.
 */
namespace RalreNor.AndroidHelpers.Listeners
{
    public delegate void PreviewFrameHandler(object sender, PreviewFrameEventArgs e);
}
