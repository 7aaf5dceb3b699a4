/*
 * Turns methods tagged with DevCommandAttribute into named commands that can be run from a text
 * command line, a bound key or a bound UI click. RegisterMethods reflects over an object, accepts
 * methods whose parameters are bool, int, float or string (at most four), builds a typed delegate
 * for each, and Register hooks key and click handlers and announces the command with a
 * CommandAdded message. Execute splits a line on spaces and tabs, finds the command by its first
 * word and parses the remaining words into the parameter types before invoking. UnregisterMethods
 * looks commands up by the same derived names, removes them and announces CommandRemoved.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Reflection;
using UnityEngine;

namespace Melvezo
{
    /// <summary>
    /// A null description is stored as an empty string when the command is registered.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class DevCommandAttribute : Attribute
    {
        private     string    description;
        
        public DevCommandAttribute(string description = null)
        {
            Description = description;
        }

        public string Description
        {
            get
            {
                return description;
            }
            private set
            {
                description = value;
            }
        }
    }
    

    /// <summary>
    /// The parameterless constructor leaves Key at the enum's default value; only a key other than
    /// KeyCode.None is hooked up by Register.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class KeyBindAttribute : Attribute
    {
        private     KeyCode    key;
        
        public KeyBindAttribute()
        {
        }

        public KeyBindAttribute(KeyCode key)
        {
            Key = key;
        }

        public KeyCode Key
        {
            get
            {
                return key;
            }
            private set
            {
                key = value;
            }
        }
    }
    

    /// <summary>
    /// The path is compared with Equals against the Subject of each Clicked message.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class ClickBindAttribute : Attribute
    {
        private     string    path;
        
        public ClickBindAttribute(string path)
        {
            Path = path;
        }

        public string Path
        {
            get
            {
                return path;
            }
            private set
            {
                path = value;
            }
        }
    }
    

    public class DevCommandManager
    {
        /// <summary>
        /// Both handlers are created once in the constructor, so registration and unregistration
        /// pass the same delegate objects.
        /// </summary>
        private     Action<InputModule.KeyDowned>    keyDownHandler;
        private     Action<UIEEventDispatcher.Clicked>    clickHandler;
        private     bool    ignoreCase;
        private     bool    enableKeyBind;
        private     bool    enableClickBind;
        /// <summary>
        /// Set just before a click-bound command is invoked, so the command can read which click
        /// triggered it.
        /// </summary>
        private     UIEEventDispatcher.Clicked    lastClicked;
        /// <summary>
        /// Kept in registration order; lookups scan it linearly, and the key and click handlers run
        /// every matching entry.
        /// </summary>
        public     List<Command> commands = new List<Command>();
        /// <summary>
        /// One instance of each message is reused for every dispatch, with its fields overwritten
        /// each time rather than a new message being built.
        /// </summary>
        private     CommandAdded    commandAdded = new CommandAdded();
        private     CommandRemoved    commandRemoved = new CommandRemoved();
        
        public DevCommandManager()
        {
            IgnoreCase = true;
            EnableKeyBind = true;
            EnableClickBind = true;
            keyDownHandler = new Action<InputModule.KeyDowned>(KeyHandler);
            clickHandler = new Action<UIEEventDispatcher.Clicked>(ClickHandler);
        }

        //===== Settings ===================================================
        public bool IgnoreCase
        {
            get
            {
                return ignoreCase;
            }
            set
            {
                ignoreCase = value;
            }
        }

        public bool EnableKeyBind
        {
            get
            {
                return enableKeyBind;
            }
            set
            {
                enableKeyBind = value;
            }
        }

        public bool EnableClickBind
        {
            get
            {
                return enableClickBind;
            }
            set
            {
                enableClickBind = value;
            }
        }

        public UIEEventDispatcher.Clicked LastClicked
        {
            get
            {
                return lastClicked;
            }
            private set
            {
                lastClicked = value;
            }
        }

        //===== Control ====================================================
        private static readonly   char[] separators = { ' ', '\t' };

        public bool Execute(string command)
        {
            // Runs of spaces and tabs count as one separator; for example "speed  2\t true"
            // becomes ["speed", "2", "true"], where index 0 is the command name and the rest are
            // arguments.
            string[] splittedCmd    = command.Split(separators, StringSplitOptions.RemoveEmptyEntries);

            // An empty or whitespace-only line yields no tokens and is rejected without a log.
            if (splittedCmd.Length < 1)
                return false;

            Command cmd = FindCommand(splittedCmd[0]);
            if (cmd == null)
            {
                Debug.Log("DevCommandManager.Execute(): No Such Command: " + splittedCmd[0]);
                return false;
            }

            // The whole token array is passed on because Invoke skips index 0 itself. Execute
            // returns true once the name matches, even if Invoke then rejects the arguments.
            Invoke(cmd, splittedCmd);

            return true;
        }

        /// <summary>
        /// Takes already-typed arguments, so no parsing happens; false means the callback threw.
        /// </summary>
        public bool Execute(Command cmd, object[] args)
        {
            return Invoke(cmd, args);
        }

        //===== Method =====================================================
        public void RegisterMethods(object target)
        {
            Type targetType = target.GetType();
            // Static and non-public methods are included: static ones are bound with a null target
            // and instance ones are bound to this object.
            MethodInfo[] methodArray    = targetType.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            foreach (MethodInfo method in methodArray)
            {
                DevCommandAttribute attr    = method.GetAttribute<DevCommandAttribute>(false);
                if (attr == null)
                    continue;

                // Name
                string methodName           = AdjustCommandName(method.Name);
                // The first method registered under a name wins. With IgnoreCase on, "Dev_Reset"
                // and "reset" collide, because both adjust to names that compare equal.
                if (FindCommand(methodName) != null)
                {
                    Debug.Log("DevCommandManager.RegisterMethods(): Command Name Duplicated: " + method.Name);
                    continue;
                }

                Command cmd         = new Command();
                cmd.name        = methodName;
                cmd.description     = attr.Description != null? attr.Description : string.Empty;

                // Parameters
                ParameterInfo[] paramArray  = method.GetParameters();
                for (int i = 0; i < paramArray.Length; ++i)
                {
                    ParameterInfo param     = paramArray[i];
                    // These four types are exactly the ones the string Invoke can parse, so any
                    // other type rejects the whole method.
                    if (param.ParameterType == typeof(bool) || param.ParameterType == typeof(int) || param.ParameterType == typeof(float) || param.ParameterType == typeof(string))
                    {
                        cmd.paramTypes.Add(param.ParameterType);
                        cmd.paramNames.Add(MakeFirstCharUpper(param.Name));
                    }
                    else
                    {
                        Debug.LogError("DevCommandManager.RegisterMethods(): Invalid ParameterType: " + targetType.Name + "." + method.Name + "( " + param.ParameterType.Name + " )");
                        // Nulling the array flags the failure so the outer loop can skip this
                        // method after the inner break.
                        paramArray  = null;
                        break;
                    }
                }
                if (paramArray == null)
                    continue;

                // Delegate
                cmd.delegateType        = GetDelegateType(method);
                // Passing false for throwOnBindFailure makes CreateDelegate return null instead of
                // throwing, and delegateType is null when there are more than four parameters;
                // both cases end up in the null check below.
                cmd.callback         = cmd.delegateType == null? null : Delegate.CreateDelegate(cmd.delegateType, method.IsStatic? null : target, method, false);
                if (cmd.callback    == null)
                {
                    Debug.LogError("DevCommandManager.RegisterMethods(): Failed to create delegate: " + targetType.Name + "." + method.Name + "()");
                    continue;
                }

                // KeyBind
                KeyBindAttribute keyBind    = method.GetAttribute<KeyBindAttribute>(false);
                // KeyCode.None marks a command with no key binding.
                cmd.keyCode                      = keyBind == null? KeyCode.None : keyBind.Key;

                ClickBindAttribute clickBind    = method.GetAttribute<ClickBindAttribute>(false);
                if (clickBind != null)
                {
                    // clickPath stays null when there is no ClickBindAttribute, and Register
                    // checks it with IsNullOrEmpty.
                    cmd.clickPath                  = clickBind.Path;
                }

                Register(cmd);
            }
        }

        public void UnregisterMethods(object target)
        {
            Type targetType = target.GetType();
            MethodInfo[] methodArray    = targetType.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            foreach (MethodInfo method in methodArray)
            {
                DevCommandAttribute attr    = method.GetAttribute<DevCommandAttribute>(false);
                if (attr == null)
                    continue;

                // Uses the same name derivation as registration, so a lookup finds what
                // RegisterMethods added.
                string methodName           = AdjustCommandName(method.Name);
                Command cmd            = FindCommand(methodName);
                if (cmd == null)
                {
                    Debug.Log("DevCommandManager.UnregisterMethods(): Can't find the command: " + method.Name);
                    continue;
                }

                Unregister(cmd);
            }
        }

        #region Handler
        [Melvezo.Handler]
        public void Handler_ExecuteCommandLine(ExecuteCommandLine msg)
        {
            // The success flag is dropped; a failed lookup has already been logged by Execute.
            Execute(msg.commandLine);
        }

        [Melvezo.Handler]
        public void Handler_RefreshRequest(RefreshCall msg)
        {

            // Replays a CommandAdded for every registered command, in list order.
            for (int i = 0; i < commands.Count; ++i)
            {
                DispatchCommandAdded(commands[i]);
            }
        }

        //===== Message ====================================================
        [Serializable]
        public class ExecuteCommandLine : MessageBase
        {
            public  string      commandLine;
        }

        [Serializable]
        public class CommandAdded : MessageBase
        {
            public  string              name;
            public  string              description;
            /// <summary>
            /// When the message is dispatched, these lists are replaced by the command's own lists,
            /// so receivers see the same list objects the command holds.
            /// </summary>
            public  List<Type>          paramTypes = new List<Type>();
            public  List<string>        paramNames = new List<string>();
        }

        [Serializable]
        public class CommandRemoved : MessageBase
        {
            public  string              name;
        }

        [Serializable]
        public class Screenshot : MessageBase
        {
            public  string              fileName = null;
            public  byte[]              data  = null;
        }
        #endregion

        //===== Type =======================================================
        public    class Command
        {
            /// <summary>
            /// Stores the name without any "Dev_" prefix; this is the key used by FindCommand.
            /// </summary>
            public     string    name;
            public     string    description;
            /// <summary>
            /// Either an Action or a Func type closed over the parameter types, as built by
            /// GetDelegateType.
            /// </summary>
            public     Type    delegateType;
            public     Delegate    callback;
            /// <summary>
            /// Kept parallel to paramNames, one entry per method parameter in declaration order.
            /// </summary>
            public     List<Type>    paramTypes = new List<Type>();
            public     List<string>    paramNames = new List<string>();
            public     KeyCode    keyCode;
            public     string    clickPath;

            public Command()
            {
            }
        }

        #region Refresh
        public class RefreshCall : MessageBase
        {
            public      RefreshCall()
            {
            }
        }
        #endregion

        //===== Callback ===================================================
        private void KeyHandler(InputModule.KeyDowned kd)
        {
            for (int i = 0; i < commands.Count; ++i)
            {
                Command cmd = commands[i];
                // Every command bound to the pressed key runs. The call passes null, which
                // resolves to the string[] overload; that treats null as zero arguments, so a
                // key-bound command with parameters only logs a count mismatch.
                if (kd.Subject.Equals(cmd.keyCode))
                {
                    Invoke(cmd, null);
                }
            }
        }

        private void ClickHandler(UIEEventDispatcher.Clicked click)
        {
            for (int i = 0; i < commands.Count; ++i)
            {
                Command cmd = commands[i];
                if (click.Subject.Equals(cmd.clickPath))
                {
                    // LastClicked is updated before each matching invocation, and the same
                    // null-argument rule as for keys applies.
                    LastClicked = click;
                    Invoke(cmd, null);
                }
            }
        }

        //===== Method =====================================================
        private Command FindCommand(string name)
        {
            for (int i = 0; i < commands.Count; ++i)
            {
                Command cmd = commands[i];
                // IgnoreCase picks the comparison; for example "SPEED" finds "Speed" only when it
                // is true.
                if (string.Compare(cmd.name, name, IgnoreCase? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal) == 0)
                    return cmd;
            }

            return null;
        }

        private void Register(Command cmd)
        {
            // Without an InputModule the command is still added and can run from the command line,
            // but no key handler is registered for it.
            if (cmd.keyCode != KeyCode.None)
            {
                InputModule inputModule = GameSystem.FindModule<InputModule>();
                if (inputModule != null)
                {
                    inputModule.RegisterDownKey(cmd.keyCode);
                    GameSystem.s_instance.RegisterHandler<InputModule.KeyDowned>(keyDownHandler, cmd.keyCode);
                }
            }

            if (!cmd.clickPath.IsNullOrEmpty())
            {
                GameSystem.s_instance.RegisterHandler<UIEEventDispatcher.Clicked>(clickHandler, cmd.clickPath);
            }

            // The command is added only after its handlers are hooked, and then announced.
            commands.Add(cmd);

            DispatchCommandAdded(cmd);
        }

        private void DispatchCommandAdded(Command cmd)
        {
            commandAdded.name  = cmd.name;
            commandAdded.description = cmd.description;
            // The command's lists are assigned by reference, not copied.
            commandAdded.paramTypes = cmd.paramTypes;
            commandAdded.paramNames = cmd.paramNames;
            GameSystem.Dispatch<CommandAdded>(commandAdded);
        }

        private Type GetDelegateType(MethodInfo method)
        {
            ParameterInfo[] parameterArray  = method.GetParameters();

            // The largest delegate shapes used below are Func<,,,,> and Action<,,,>, which hold
            // four parameters.
            if (parameterArray.Length > 4)
            {
                Debug.LogError("DevCommandManager.GetDelegateType(): Support up to 4 Parameters: " + method.Name);
                return null;
            }

	        Type returnType                 = method.ReturnType;
            // When the method returns a value, one extra slot holds the return type last, matching
            // Func's type argument order; for example int Foo(bool, float) gives [bool, float,
            // int], which becomes Func<bool, float, int>.
            Type[] typeArray                = new Type[parameterArray.Length + (returnType == typeof(void)? 0 : 1)];
            for (int i = 0; i < parameterArray.Length; ++i)
                typeArray[i]                = parameterArray[i].ParameterType;

	        Type genericType                = null;
	        if (returnType != typeof(void))
	        {
                typeArray[typeArray.Length - 1] = returnType;
        		switch (parameterArray.Length)
        		{
        		case 0: genericType             = typeof(Func<>); break;
        		case 1: genericType             = typeof(Func<,>); break;
        		case 2: genericType             = typeof(Func<,,>); break;
        		case 3: genericType             = typeof(Func<,,,>); break;
                case 4: genericType             = typeof(Func<,,,,>); break;
                }
	        }
	        else
	        {
		        switch (parameterArray.Length)
        		{
        		// A parameterless void method maps to the non-generic Action, which cannot go
        		// through MakeGenericType.
        		case 0: return typeof(System.Action);
                case 1: genericType             = typeof(Action<>); break;
                case 2: genericType             = typeof(Action<,>); break;
                case 3: genericType             = typeof(Action<,,>); break;
                case 4: genericType             = typeof(Action<,,,>); break;
                }
	        }

            return genericType.MakeGenericType(typeArray);
        }

        private void Unregister(Command cmd)
        {
            if (cmd.keyCode != KeyCode.None)
            {
                InputModule inputModule = GameSystem.FindModule<InputModule>();
                if (inputModule != null)
                {
                    // Uses the same InputModule check as Register, so the handler is removed only
                    // under the condition in which it was added.
                    GameSystem.s_instance.UnregisterHandler<InputModule.KeyDowned>(keyDownHandler, cmd.keyCode);
                }
            }

            if (!cmd.clickPath.IsNullOrEmpty())
            {
                GameSystem.s_instance.UnregisterHandler<UIEEventDispatcher.Clicked>(clickHandler, cmd.clickPath);
            }

            // Removed from the list before CommandRemoved is dispatched, using the reused message
            // instance.
            commands.Remove(cmd);
            commandRemoved.name = cmd.name;
            GameSystem.Dispatch<CommandRemoved>(commandRemoved);
        }

        private void Invoke(Command cmd, string[] args)
        {
            int paramCount  = cmd.paramTypes.Count;
            // Subtracts one because args[0] is the command name; null, as passed by the key and
            // click handlers, counts as zero inputs.
            int inputCount  = args == null? 0 : args.Length - 1;
            if (paramCount != inputCount)
            {
                Debug.Log(string.Format("Command({0}) requires {1} parameters but \"{2}\" passed", cmd.name, paramCount, inputCount));
                return;
            }

            object[] argsForInvoke  = new object[paramCount];
            for (int i = 0; i < argsForInvoke.Length; ++i)
            {
                // Offset by one to skip the command name.
                string arg      = args[i + 1];
                Type type       = cmd.paramTypes[i];
                if (type == typeof(bool))
                {
                    bool ret    = false;
                    // bool.TryParse accepts only "true" or "false" in any letter case, so "1" is
                    // rejected.
                    if (!bool.TryParse(arg, out ret))
                    {
                        Debug.Log(string.Format("Command({0}) requires Bool parameter({1}) but \"{2}\" passed", cmd.name, i + 1, arg));
                        return;
                    }

                    argsForInvoke[i] = ret;
                }
                else if (type == typeof(int))
                {
                    int ret     = 0;
                    if (!int.TryParse(arg, out ret))
                    {
                        Debug.Log(string.Format("Command({0}) requires Int parameter({1}) but \"{2}\" passed", cmd.name, i + 1, arg));
                        return;
                    }

                    argsForInvoke[i] = ret;
                }
                else if (type == typeof(float))
                {
                    float ret   = 0f;
                    // float.TryParse without a culture argument follows the current culture, so
                    // the expected decimal separator depends on it.
                    if (!float.TryParse(arg, out ret))
                    {
                        Debug.Log(string.Format("Command({0}) requires Float parameter({1}) but \"{2}\" passed", cmd.name, i + 1, arg));
                        return;
                    }

                    argsForInvoke[i] = ret;
                }
                else if (type == typeof(string))
                {
                    argsForInvoke[i] = arg;
                }
                else
                {
                    // RegisterMethods admits only the four handled types, so this branch does not
                    // occur for registered commands.
                    Debug.LogError("DevCommandManager.Invoke(): Unknown Paramter Type. Can't reach here");
                    return;
                }
            }

            // Unlike the object[] overload, there is no catch here. An exception from the command,
            // wrapped by DynamicInvoke in TargetInvocationException, goes up to Execute or to the
            // key or click handler.
            cmd.callback.DynamicInvoke(argsForInvoke);
        }

        /// <summary>
        /// The arguments are not checked against paramTypes here; DynamicInvoke throws on a wrong
        /// count or type, and that exception is logged and reported as false.
        /// </summary>
        private bool Invoke(Command cmd, object[] args)
        {
            try
            {
                cmd.callback.DynamicInvoke(args);
                return true;
            }
            catch (Exception e)
            {
                Debug.LogException(e);       
            }

            return false;
        }

        /// <summary>
        /// Used for the display names of parameters; for example "speed" becomes "Speed", and an
        /// empty string is returned unchanged.
        /// </summary>
        private string MakeFirstCharUpper(string str)
        {
            if (str.Length > 0)
                return char.ToUpper(str[0]) + str.Substring(1);
            return str;
        }

        private string AdjustCommandName(string name)
        {
            // The prefix match is case-sensitive; "Dev_Reset" becomes "Reset", while "dev_Reset"
            // keeps its full name.
            if (name.StartsWith("Dev_"))
                return name.Substring("Dev_".Length);

            return name;
        }
    }
}
