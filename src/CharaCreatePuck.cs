/*
 * Defines a MonoBehaviour in the app namespace with a Start hook and a LoadParts method that takes
 * a path string.
 */
using UnityEngine;
using app;
namespace app {
    public class CharaCreatePuck : MonoBehaviour
    {
        // Use this for initialization
        void Start()
        {

        }

        public void LoadParts(string load_path)
        {

        }
    }
}
