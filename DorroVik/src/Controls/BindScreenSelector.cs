/*
 * Exposes a ScreenSelector as a bindable field. Its text form is the selected screen followed by
 * the IDs of the listed screens, all separated by semicolons, e.g. "2;5;7".
 */
using PnPAL.Register;
using DorroVik.Param;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;

namespace DorroVik.Controls
{
    public class BindScreenSelector : ScreenSelector, IBindableField
    {
        public BindScreenSelector(IEnumerable<RegisterBase> r, List<EquipmentScreen> s, int fixedScreen) : base(r, s, fixedScreen)
        {
        }

        public BindingExpressionBase bindExpression { get; set; }

        public object ValueAsObject { get; set; }

        public List<EquipmentScreen> GetScreens()
        {
            return ctrlScreenSlider.Items.ToList();
        }
        internal void UpdateList(int screen)
        {
            // Calls Invalidate on every register held by the base selector before the screens are
            // loaded again.
            foreach (var reg in this.regs)
            {
                reg.Invalidate();
            }

            LoadScreens(screen);
        }

        public string GetTextValue()
        {
            int selectedScreen = 0;
            try
            {
                // If reading the selection throws, 0 is written in its place.
                selectedScreen = SelectedScreen;
            }
            catch
            {

            }

            return $"{selectedScreen};{string.Join(";", ctrlScreenSlider.Items.Select(x => x.ID))}";

        }

        public void SetTextValue(string value)
        {
            string[] parts = value.Split(';');
            int selectedScreen = int.Parse(parts.ElementAt(0));
            // Empty parts, such as from a trailing semicolon, are skipped, and IDs not found in
            // CustomScreens are dropped.
            string[] screensInList = parts.Skip(1).Where(x => x.Length > 0).ToArray();
            List<EquipmentScreen> CurrentScreenList = new List<EquipmentScreen>();

            foreach (var screen in screensInList)
            {
                var CustomScreen = CustomScreens.FirstOrDefault(x => x.ID == int.Parse(screen));

                if (CustomScreen != null)
                {
                    CurrentScreenList.Add(CustomScreen);
                }
            }

            // A non-zero selection is raised by one before loading, so "2;5;7" loads with 3; 0 is
            // passed as is.
            if (selectedScreen != 0)
            {
                selectedScreen++;
            }

            LoadScreens(selectedScreen, CurrentScreenList);

        }
    }
}
