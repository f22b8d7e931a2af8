namespace RepartosNet
{
    /// <summary>
    /// Plain record of a name and an Activ flag, without validation.
    /// </summary>
    partial class Zonas
    {
        public Zonas()
        {
        }
    }
}
