namespace DorroVik.Log
{
    /// <summary>
    /// Common type for the surrogate's Data, letting one member carry any wrapped header value.
    /// </summary>
    public partial interface IProductHeaderValue
    {
        ///<summary>
        /// Retorna o Object do tipo do valor
        ///</summary>
        object GetObject();
    }
}
