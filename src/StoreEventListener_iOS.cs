/*
 * Declares an empty MonoBehaviour with no members or event handlers.
 */
using UnityEngine;

namespace app
{
    public class StoreEventListener_iOS : MonoBehaviour
    {
    }
}
