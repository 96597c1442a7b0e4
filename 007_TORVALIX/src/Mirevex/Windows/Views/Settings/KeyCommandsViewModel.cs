using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using TORVALIX.MEF;
using TORVALIX.Windows;
using TORVALIX.Windows.Views;

namespace TORVALIX.Mirevex.Windows.Views.Settings
{
    /// <summary>
    /// Groups every key command that has a description by scope; groups and entries keep the order
    /// in which they first appear in KeyDescriptions.
    /// </summary>
    public class KeyCommandsViewModel : ApplicationViewModel
    {
        private ObservableCollection<CommandGroups> _keyCommands;

        public class CommandPair
        {
            public string Description { get; set; }
            public string Keys { get; set; }
        }

        public class CommandGroups
        {
            public string CommandScope { get; set; }
            public List<CommandPair> CommandPairs { get; set; }
        }

        private KeyCommandManager _keyCommandManager;

        [Import]
        public KeyCommandManager CommandManger
        {
            get { return _keyCommandManager; }
            set { _keyCommandManager = value; }
        }

        public KeyCommandsViewModel()
        {
            // Must run before SetUpKeyCommandList, which reads the _keyCommandManager filled in by
            // this import.
            CompositionInitializer.SatisfyImports(this);

            _keyCommands = new ObservableCollection<CommandGroups>();

            SetUpKeyCommandList();
        }

        public ObservableCollection<CommandGroups> KeyCommands
        {
            get { return _keyCommands; }
            set
            {
                _keyCommands = value;
                NotifyPropertyChanged(() => KeyCommands);
            }
        }

        private void SetUpKeyCommandList()
        {
            // Add all of the KeyCommands with a description to the list of displayed commands
            foreach (var command in _keyCommandManager.KeyDescriptions.Where(c => !string.IsNullOrEmpty(c.Value.Description)))
            {
                // Some of the commands have more than one scope - this allows a command to be assigned to more than one group on the KeyCommands list
                foreach (KeyCommandScopes scope in command.Value.CommandScope)
                {
                    // Local copy for the lambda below, because C# 4 shares one foreach variable
                    // across iterations.
                    KeyCommandScopes currentCommandGroup = scope;

                    // Determine if this group has already been used, if not, add it to the group
                    var group = _keyCommands.Where(g => g.CommandScope == _keyCommandManager.KeyCommandScopeToString[currentCommandGroup]).FirstOrDefault();

                    if (group != null)
                    {
                        // Determine if this command is a duplicate (multiple key sequences to perform the same action, if not, add it to the group
                        var currentCommand = command;
                        var commandPair = group.CommandPairs.Where(c => c.Description == currentCommand.Value.Description).FirstOrDefault();
                        if (commandPair == null)
                        {
                            // KeyName turns underscores into separators, so Ctrl_O is shown as
                            // "Ctrl + O".
                            group.CommandPairs.Add(new CommandPair { Keys = KeyName(currentCommand.Key), Description = currentCommand.Value.Description });
                        }
                        else
                        {
                            // A further key with the same description is appended, giving for
                            // example "Ctrl + O  or  F2".
                            commandPair.Keys += "  or  " + KeyName(currentCommand.Key);
                        }
                    }
                    else
                    {
                        _keyCommands.Add(new CommandGroups
                        {
                            CommandScope = _keyCommandManager.KeyCommandScopeToString[scope],
                            CommandPairs = new List<CommandPair> {new CommandPair {Keys = KeyName(command.Key), Description = command.Value.Description}}
                        });
                    }
                }
            }
        }

        /// <summary>
        /// The keyboard name of a key, with underscores shown as " + ". A hardware-button name
        /// shares its value with a keyboard shortcut, so the name with an underscore is preferred.
        /// </summary>
        private static string KeyName(KeyCombination key)
        {
            var names = Enum.GetNames(typeof(KeyCombination)).Where(n => Enum.Parse(typeof(KeyCombination), n).Equals(key));
            return (names.FirstOrDefault(n => n.Contains("_")) ?? names.First()).Replace("_", " + ");
        }
    }
}
