/*
 * Bundles an array of GIDs, a target template GID and an integer NoneKeepAmt. The only constructor
 * requires all three and overwrites the property initialisers.
 */
namespace CaltaZa.DTO
{
    public class SwitchTplRequest
    {
        public string[] GIDS { get; set; } = [];
        public string TplGID { get; set; } = "";
        public int NoneKeepAmt { get; set; } = 0;

        public SwitchTplRequest(string[] gids, string tplgid, int nonekeekamt)
        {
            GIDS = gids;
            TplGID = tplgid;
            NoneKeepAmt = nonekeekamt;
        }
    }
}
