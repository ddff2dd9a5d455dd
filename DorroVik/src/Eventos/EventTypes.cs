/*
 * Event enums: an operation status, plus three enums that are each tied by attribute to their own
 * TypeConverter for display text.
 */
using System.Xml.Serialization;
using System.ComponentModel;

namespace DorroVik.Eventos
{
    /// <summary>
    /// Success is 0, so an unset TypeStatus reads as Success.
    /// </summary>
    public enum TypeStatus { Success, Error, Warning }

    [TypeConverterAttribute(typeof(TypeActionLocalizedConverter))]
    public enum TypeAction
    {
        Abrir, Fechar
    }

    [TypeConverterAttribute(typeof(ReleLocalizedConverter))]
    public enum ReleType
    {
        Rele01, Rele02, Ambos
    }

    [TypeConverterAttribute(typeof(DayOfWeekLocalizedConverter))]
    public enum DiasDaSemana
    {
        /// <summary>
        /// Domingo is 0 and Sabado is 6, with Diariamente last at 7.
        /// </summary>
        Domingo,
        Segunda,
        Terca,
        Quarta,
        Quinta,
        Sexta,
        Sabado,
        Diariamente
    }
}
