namespace DorroVik
{
    /// <summary>
    /// Header for older IMS models that also carries an index held as text.
    /// </summary>
    class HeaderIMSLegacy : Header //Modelos antigos de IMS
    {
        public string index { get; set; }
    }
}
