/*
 * Bundles a save file's name with its player and company records. All three are set once in the
 * constructor and cannot be changed from outside.
 */
namespace DataClass
{
    public class SaveFileInfo
    {
		public string FileName { get; private set; }
		public PlayerInfo PlayerInfo { get; private set; }
		public Company Company { get; private set; }

		public SaveFileInfo(string filename, PlayerInfo playerinfo, Company company)
		{
			FileName = filename;
			PlayerInfo = playerinfo;
			Company = company;
		}
    }
}
