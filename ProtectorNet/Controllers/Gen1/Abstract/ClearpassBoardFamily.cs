namespace ProtectorNet.Controllers.Gen1.Abstract
{
    /// <summary>
    /// The board family of a door panel, numbered as its name (CPR2 = 2). A panel of none of these
    /// families (this product's POE and PRS boards) keeps 0; the inside and outside reader update counts
    /// every reader of the panel for these families.
    /// </summary>
    public enum ClearpassBoardFamily
    {
        CPR2 = 2,
        CPR3 = 3,
        CPR4 = 4,
        CPR6 = 6
    }
}
