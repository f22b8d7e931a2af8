namespace RepartosNet
{
    /// <summary>
    /// Display filter flags; each property starts false until the caller sets it.
    /// </summary>
    internal class OpcionFiltros
    {
        public bool Verptes { get; set; }
        public bool Verfdos { get; set; }
        public bool Verruta { get; set;}
        //Agrego nueva variable para ver cerrados [200623]
        public bool VerCerrados { get; set; }
    }
}
