/*
 * Holds an icon and text pair, set by the constructor and changeable later.
 */
namespace FTP_Manager.Models
{
    class ListViewMenuItem
    {
        public string Icon { get; set; }
        public string Text { get; set; }


        public ListViewMenuItem(string icon, string text)
        {
            Icon = icon;
            Text = text;
        }
    }
}
