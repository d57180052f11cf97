/*
 * Lists the ad placement values, with Max as the final entry, and holds two integer ad constants
 * that are both 5.
 */
namespace app
{
    public class AdsDefine
    {
        public enum Location
        {
            Startup,
            MainMenu,
            GameOver,
            Pause,
            RewordContinue,
            ResultRewordLife,

            Max,
        }

        public const int AD_RESUME_MINUTE = 5;
        public const int AD_GAMEPLAY_NUM = 5;
    }
}
