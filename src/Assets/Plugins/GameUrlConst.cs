/*
 * Holds compile-time string constants for the hosts the game downloads from, sends requests to, or
 * opens in a browser: local, internal-network, CDN and regional partner targets, plus two Korean
 * platform identifiers. Because they are const, C# inlines each value into the code that uses it,
 * so changing one means rebuilding every assembly that reads it.
 */
namespace Assets.Plugins
{
        public class GameUrlConst
        {

        /// <summary>
        /// The host and Server* base URLs all end in a slash, so a relative path can be appended
        /// directly.
        /// </summary>
        public const string Localhost = @"http://localhost/";

        public const string InternalNetwork = @"http://172.16.10.140/";

        public const string Cdnres = @"http://cdn-a.studio.example/";

        public const string CdnMxqy = @"http://cdn-b.studio.example/mxqym/moon/";

        public const string Cdnres4399Test = @"http://cdn-c.studio.example/moontest/";//内部渠道测试包地址

        public const string CdnresAndroidTw = @"http://cdn.tw-partner.example/mxqy/mxqym/tw/";//台湾渠道月神正式地址

        public const string ServerHostTw = @"http://cdn.tw-partner.example/";//台湾渠道月神请求服务器地址

        public const string CdnresAndroidKr = @"http://cdn.kr-partner.example/mxqy/mxqym/kr/";//kakao地址
       
        public const string ServerHostKr = @"http://cdn.kr-partner.example/";//kakao服务器请求地址

        /// <summary>
        /// 韩国平台分为2种
        /// </summary>
        public const string KoreaPlatformUnite = "unitePlatform";
        public const string KoreaPlatformKakao = "kakaoPlatform";

        /// <summary>
        /// 完整包
        /// </summary>
        public const string ServerUrlIphonePlayer = @"http://cdn-b.studio.example/apollo/IOS/";

        public const string ServerUrlWindowsPlayer = @"http://172.16.10.139/download/apollo/Windows/";

        /// <summary>
        /// The Windows-editor entry points at the Android folder and the OSX-editor entry at the
        /// Ios folder, so editor runs fetch the mobile package sets.
        /// </summary>
        public const string ServerUrlWindowsEditor = @"http://172.16.10.139/download/apollo/Android/";

        public const string ServerUrlOsxEditor = @"http://172.16.10.139/download/apollo/Ios/";

        /// <summary>
        /// The Open* URLs have no trailing slash, unlike the Server* ones, so a caller appending a
        /// path must add the separator itself.
        /// </summary>
        public const string OpenUrlIphonePlayer = @"http://cdn-d.studio.example/apollo";

        public const string OpenUrlWindowsPlayer = @"http://172.16.10.139/download/apollo";

        public const string OpenUrlWindowsEditor = @"http://172.16.10.139/download/apollo";

        /// <summary>
        /// Already carries query parameters, so it is a complete page address rather than a base to
        /// extend.
        /// </summary>
        public const string OpenUrlAndroidTw = @"http://www.tw-partner.example/code/game/download?cid=28&gid=YOUR_GAME_ID";       
    }
}
