namespace RepartosNet
{
    /// <summary>
    /// Plain record of a name and an Activ flag, without validation.
    /// </summary>
    class Zonas
    {
        public string Nombre { get; set; }
        public bool Activ { get; set; }

        public Zonas()
        {
        }
    }
}
