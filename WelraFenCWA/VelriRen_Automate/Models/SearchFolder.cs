/*
 * Search folder row whose nullable FolderID is the key. SearchesManager leaves it null on insert
 * and reads the assigned ID back.
 */
using System.ComponentModel.DataAnnotations;
using WelraFenFramework.Annotations;

namespace WelraFenCWA.VelriRen_Automate.Models
{
    [DatabaseModel("searchfolders")]
    public class SearchFolder
    {
        [Key]
        public int? FolderID { get; set; }
        public string Name { get; set; }
        public string GUID { get; set; }
    }
}
