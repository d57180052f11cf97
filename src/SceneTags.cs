/*
 * Scene identifiers 0 to 6, with None at -1 and Max at seven.
 */
namespace app
{
  public enum SceneTags
  {
    None = -1,
    Loading = 0,
    MainGame = 1,
    StageSelect = 2,
    Title = 3,
    AssetDownload = 4,
    Story = 5,
    CharacterCreate = 6,
    Max = 7,
  }
}
