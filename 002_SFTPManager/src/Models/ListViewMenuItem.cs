/*
 * Holds an icon and a text value, both settable, for one list menu entry.
 */
namespace SFTP_Manager.Models
{
    class ListViewMenuItem
    {
        public string Icon { set; get; }
        public string Text { set; get; }

        public ListViewMenuItem(string icon, string text)
        {
            Icon = icon;
            Text = text;
        }
    }

}
