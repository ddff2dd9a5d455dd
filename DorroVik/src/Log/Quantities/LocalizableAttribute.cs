using System;
namespace DorroVik.Log.Quantities;
/// <summary>
/// Classe que implementa o atributo que indica que deve ser localizado o enumerado ou propriedade associada
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class LocalizableAttribute : System.Attribute
{
    private string localizableString;

    public string Localized
    {
        get
        {
            // The text is looked up on every read rather than stored, so it follows the current
            // localization.
            return Utils.StringLocalizavel(localizableString);
        }
    }
    public LocalizableAttribute(string loc)
    {
        localizableString = loc;
    }

   }
