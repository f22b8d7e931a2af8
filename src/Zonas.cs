/*
 * Plain data holder pairing a name with a boolean Activ flag.
 */
namespace RepartosNet
{
    class Zonas
    {
        public string Nombre { get; set; }
        public bool Activ { get; set; }

        public Zonas()
        {
        }
    }
}
