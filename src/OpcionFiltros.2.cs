namespace RepartosNet
{
    /// <summary>
    /// Plain holder of three independent flags; all default to false.
    /// </summary>
    class OpcionFiltros
    {
        public bool Verptes { get; set; }
        public bool Verfdos { get; set; }
        public bool Verruta { get; set; }
    }
}
