/*
 * Saves a screenshot named after the current scene and logs the camera's orthographic size, its
 * world-space center and corner points, and the screen size. A capture is triggered by F1 in
 * Update during play, by F1 key-down GUI events outside play mode, or by a press-and-release in
 * OnPress that moves more than 100 pixels. Init must supply the scene name and camera first.
 * Without a camera, SaveData logs nothing, but the screenshot is still taken. The save folder
 * depends on the platform, and in the Windows editor Explorer is then opened on it.
 */
using System.IO;
using System.Diagnostics;
using UnityEngine;

namespace com.game.map.Core
{
    public class TestShot : MonoBehaviour
    {
        Camera _camera;
        string _imgPath = string.Empty;
        string _currentSceneName = default;
        Vector3 _cachePos;

        public void Init(string name, Camera camera)
        {
            UnityEngine.Debug.LogError("sceneName:" + name + ",,camera:" + camera);
            _currentSceneName = name;
            _camera = camera;
            SetCurrent();
        }
        void OnPress(bool state)
        {
            if (state)
            {
                // On press this stores the start position. On release the field is overwritten
                // with the drag offset.
                _cachePos = Input.mousePosition;
            }
            else
            {
                _cachePos = Input.mousePosition - _cachePos;
                // The squared length is compared with 10000, which means a drag longer than 100
                // pixels. A drag of (60,80) gives exactly 10000 and does not capture, while
                // (61,80) does.
                var dis = _cachePos.x * _cachePos.x + _cachePos.y * _cachePos.y;
                if (dis > 10000)
                {
                    ShotImg();
                    SaveData();
                }
            }
        }

        void SetCurrent()
        {
            // In play mode Update already handles F1, so returning here keeps a single press from
            // capturing twice.
            if (UnityEngine.Application.isPlaying)
                return;
            Event current = Event.current;
            if (current == null)
                return;
            if (current.isKey && current.rawType == EventType.KeyDown)
            {
                // 截屏保存
                if (current.keyCode == KeyCode.F1)
                {
                    ShotImg();
                    SaveData();
                }
            }
        }

        void Update()
        {
            if (Input.GetKeyDown(KeyCode.F1))
            {
                ShotImg();
                SaveData();
            }
        }

        void OnGUI()
        {
            SetCurrent();
        }

        void SaveData()
        {
            if (_camera == null)
                return;

            //中心点
            var mid = _camera.ScreenToWorldPoint(new Vector3(Screen.width / 2f, Screen.height / 2f, 1f));
            //左下角
            var bottomLeft = _camera.ScreenToWorldPoint(new Vector3(0, 0, 1f));
            //右上角
            var topRight = _camera.ScreenToWorldPoint(new Vector3(Screen.width, Screen.height, 1f));

            UnityEngine.Debug.Log(string.Format("<color=#00ff00>[当前场景名字]  </color><color=#F6C005>{0}</color>", _currentSceneName));
            UnityEngine.Debug.Log(string.Format("<color=#00ff00>[当前相机size]  </color><color=#F6C005>{0}</color>", _camera.orthographicSize));
            UnityEngine.Debug.Log(string.Format("<color=#00ff00>[中心点坐标]  </color><color=#F6C005>{0}</color>", mid));
            UnityEngine.Debug.Log(string.Format("<color=#00ff00>[左下角]  </color><color=#F6C005>{0}</color>", bottomLeft));
            UnityEngine.Debug.Log(string.Format("<color=#00ff00>[右上角]  </color><color=#F6C005>{0}</color>", topRight));
            UnityEngine.Debug.Log(string.Format("<color=#00ff00>[屏幕尺寸]  </color><color=#F6C005>高：{0},宽：{1}</color>", Screen.height, Screen.width));

        }


        void ShotImg()
        {
            if (Application.platform == RuntimePlatform.WindowsEditor)
            {
                _imgPath = UnityEngine.Application.dataPath + "/Configs/Shot";
                if (!Directory.Exists(_imgPath))
                    Directory.CreateDirectory(_imgPath);
            }
            else if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
            {
                _imgPath = UnityEngine.Application.persistentDataPath;
                //设备上的
            }
            else
            {
                // With an empty base, the path becomes "/" followed by the scene name and ".png".
                _imgPath = string.Empty;
            }

            // Each capture of the same scene reuses this file name.
            _imgPath = _imgPath + "/" + _currentSceneName + ".png";

            UnityEngine.Debug.LogError("截图：" + _imgPath);
            Application.CaptureScreenshot(_imgPath);
            OpenDirectoryPath();
        }

        void OpenDirectoryPath()
        {
            if (Application.platform != RuntimePlatform.WindowsEditor)
                return;
            // This is the same folder ShotImg writes to in the editor, with slashes turned into
            // backslashes for Explorer.
            string dir = UnityEngine.Application.dataPath + "/Configs/Shot/";
            Process.Start("explorer.exe", dir.Replace(@"/", @"\"));
        }
    }
}
