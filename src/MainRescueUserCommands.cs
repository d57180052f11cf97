/*
 * Holds named lists of command strings, set up in a serialized asset, and turns them into a
 * dictionary from each name to its list of command lines.
 */
using UnityEngine;
using System.Collections.Generic;

namespace app {
 public class MainRescueUserCommands : ScriptableObject
 {
  [System.Serializable]
  public class UserCommandInfo
  {
   [SerializeField] public string name;
   [SerializeField] public string[] commands = new string[1];
  }
  
  [SerializeField] public UserCommandInfo[] DefineUserCommands = new UserCommandInfo[1];

  public Dictionary<string, List<string>> MakeUserCommands()
  {
   var user_commands = new Dictionary<string, List<string>>();
   for(int i = 0;i < DefineUserCommands.Length;i++)
   {
    string user_command_name = DefineUserCommands[i].name;
    // Entries that repeat a name share one list, with the later entry's commands added after the
    // earlier entry's, in array order.
    if(!user_commands.ContainsKey(user_command_name))
    {
     user_commands[user_command_name] = new List<string>();
    }

    for(int j = 0;j < DefineUserCommands[i].commands.Length;j++)
    {
     user_commands[user_command_name].Add(DefineUserCommands[i].commands[j]);
    }
   }

   return user_commands;
  }
 }
}
