/*
 * Declares an empty iOS store manager class with no members.
 */
using UnityEngine;

namespace app
{
	public class GameStoreManager_iOS
	{
    }
}
