/*
 * Table kinds, each tagged with a StringValue text; every member except UNDEFINED carries a text
 * that starts with the OBSM500_ prefix.
 */
namespace DorroVik.DataView.Tables
{
    public enum TableType
    {
        [StringValue("OBSM500_Instantaneos")]
        MEASURES,
        [StringValue("OBSM500_Harmonicos")]
        HARMONICS,
        [StringValue("OBSM500_Interharmonics")]
        INTERHARMONICS,
        [StringValue("OBSM500_Flutuacoes")]
        FLICKER,
        [StringValue("OBSM500_Disturbios")]
        DISTURBANCES,
        [StringValue("OBSM500_Inrush")]
        INRUSH,
        [StringValue("OBSM500_FormaDeOnda")]
        WAVEFORM, 
        [StringValue("OBSM500_CicloACiclo")]
        CYCLE,       
        [StringValue("OBSM500_Desequilibrio")]
        UNBALANCE,
        [StringValue("OBSM500_MainsSignalling3s")]
        MAINS3S,
        [StringValue("OBSM500_MainsSignalling200ms")]
        MAINS200MS,
        [StringValue("OBSM500_RVC")]
        RVC,
        [StringValue("OBSM500_Frequency")]
        FREQUENCY,
        [StringValue("OBSM500_Demand")]
        DEMAND,
        [StringValue("OBSM500_IO")]
        IO,       
        /// <summary>
        /// UNDEFINED sits at 15, between the real kinds and CURVE, so it is not the default value;
        /// MEASURES at 0 is.
        /// </summary>
        [StringValue("")]
        UNDEFINED,
        /// <summary>
        /// CURVE follows UNDEFINED, so its number is 16; moving it would change the numbers of the
        /// members around it.
        /// </summary>
        [StringValue("OBSM500_Curva")]
        CURVE
    }
}
