namespace RepartosNet
{
    /// <summary>
    /// Plain holder of three independent flags; all default to false.
    /// </summary>
    partial class OpcionFiltros
    {
    }
}
