/*
 * Handles leaving the scene or the application. Escape either quits outright or saves image
 * results and loads the menu scene, depending on whether a gp.lock file sits beside the data
 * folder. Any application quit is intercepted once so the images are saved first.
 */
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using LorreNix;
using DG.Tweening;
using UnityEngine.Events;

namespace MCT
{
    public class QuitManager : MonoBehaviour
    {
        public int menuSceneIndex;

        private bool _isGPLockFound, _imagesAreSaved;

        public UnityEvent BeforeApplicationQuit;

        void Start()
        {
            _isGPLockFound = File.Exists(Application.dataPath + "/../gp.lock");
            // Application.wantsToQuit is static, so OnDestroy must remove this handler.
            Application.wantsToQuit += WantsToQuit;
        }

        void Update()
        {
            if (Input.GetKeyDown(KeyCode.Escape))
                Quit();
        }

        public void Quit()
        {
            if (_isGPLockFound)
                Application.Quit();
            else
                Singleton<SaveManager>.Instance.SaveImageResults(() =>
                    GoToMenu()
                );
        }

        #region Private

        private void GoToMenu()
        {
            // Tweens are stopped before the scene change so none keep running on objects being
            // unloaded.
            DOTween.KillAll();
            SceneManager.LoadScene(menuSceneIndex);
        }

        #endregion

        private bool WantsToQuit()
        {
            Debug.Log("WantsToQuit");

            if (!_imagesAreSaved)
            {
                Singleton<SaveManager>.Instance.SaveImageResults(() =>
                {
                    // Set before Application.Quit, which calls WantsToQuit again; the flag makes
                    // that second call return true instead of saving once more.
                    _imagesAreSaved = true;
                    if (_isGPLockFound)
                        this.BeforeApplicationQuit.Invoke();

                    Application.Quit();
                });
                // False cancels this quit until the save callback requests it again.
                return false;
            }
            else
            {
                return true;
            }
        }

        void OnDestroy()
        {
            Application.wantsToQuit -= WantsToQuit;
        }
    }
}
