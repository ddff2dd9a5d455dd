/*
 * Declares the application's routed UI commands as shared static fields. Each gets a display text,
 * a command name and RibbonWindow as owner type, in that order of constructor arguments.
 */
using Fluent;

using System.Reflection;
using System.Windows.Input;

namespace DorroVik.Commands
{
    /// <summary>
    /// The class is static, so each command exists once and every use refers to the same instance.
    /// </summary>
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public static class Command
    {
        public static readonly RoutedUICommand Tabela = new RoutedUICommand("Abrir Tabela", "Tabela", typeof(RibbonWindow));
        public static readonly RoutedUICommand Memoria = new RoutedUICommand("Abrir Memoria", "Memoria", typeof(RibbonWindow));
        /// <summary>
        /// The command name, ListEquip, differs from the field name, so anything that looks the
        /// command up by name must use that string.
        /// </summary>
        public static readonly RoutedUICommand ListaEquip = new RoutedUICommand("Abrir Lista Equipamento", "ListEquip", typeof(RibbonWindow));
        public static readonly RoutedUICommand Preferencias = new RoutedUICommand("Abrir Preferencias", "Preferencias", typeof(RibbonWindow));
        public static readonly RoutedUICommand Relatorio = new RoutedUICommand("Abrir Relatorio", "Relatorio", typeof(RibbonWindow));
        public static readonly RoutedUICommand Grafico = new RoutedUICommand("Abrir Grafico", "Grafico", typeof(RibbonWindow));
        public static readonly RoutedUICommand Parametrizacao = new RoutedUICommand("Abrir Parametrizacao", "Parametrizacao", typeof(RibbonWindow));
        /// <summary>
        /// Fluent.RibbonWindow is the same type as the unqualified RibbonWindow above, through the
        /// using Fluent directive.
        /// </summary>
        public static readonly RoutedUICommand Instantanea = new RoutedUICommand("Abrir Instantanea", "Instantanea", typeof(Fluent.RibbonWindow));
        /// <summary>
        /// Named ListaRedes, without the field's trailing S.
        /// </summary>
        public static readonly RoutedUICommand ListaRedesS = new RoutedUICommand("Abrir Lista de Redes", "ListaRedes", typeof(Fluent.RibbonWindow));
        public static readonly RoutedUICommand CartaoSD = new RoutedUICommand("Abrir Cartao SD", "CartaoSD", typeof(Fluent.RibbonWindow));
        public static readonly RoutedUICommand AbrirBLB = new RoutedUICommand("Abre BLB", "AbreBLB", typeof(Fluent.RibbonWindow));
        
        public static readonly RoutedUICommand Quit = new RoutedUICommand("Sair", "Sair", typeof(RibbonWindow));
    }
}
