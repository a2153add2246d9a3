namespace OptiSync
{
    /// <summary>JPK marks of a document: GTU goods groups and procedure codes.</summary>
    public enum JpkCodeType
    {
        GTU = 1,
        PROCEDURE = 2,
    }
}
