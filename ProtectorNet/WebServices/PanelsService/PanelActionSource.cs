namespace ProtectorNet.WebServices.PanelsService
{
    /// <summary>
    /// What on the panel triggers an action listed by QueryPanelActions.
    /// </summary>
    public enum PanelActionSource
    {
        Input,
        User,
        Reader,
        TripleSwipe
    }
}
