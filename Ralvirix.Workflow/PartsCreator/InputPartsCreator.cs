using Ralvirix.Pslib.Util;
using System;
using System.Reflection;
using Ralvirix.ClientPortal.RuleDefinitions;

namespace Ralvirix.ClientPortal.Workflow.PartsCreator
{
    /// <summary>
    /// Loads the input part from the fixed "DrvInput" plug-in assembly, not from the Input entry of
    /// the rule file.
    /// </summary>
    internal class InputPartsCreator : PartsChecker
    {
        private static readonly string DRVINPUT_PARTS = "DrvInput";
        private IInputPart inputPart;

        /// <summary>
        /// Create Input parts.
        /// </summary>
        /// <returns>
        /// If this Method normal end and create parts object, return a Input part object.
        /// </returns>
        public IInputPart GetInputPart()
        {
            var partsAssemblyName = string.Format(PartsCreator.PARTS_ASSEMBLY_NAME_FORMAT, DRVINPUT_PARTS);
            Assembly partsAssembly = Assembly.LoadFrom(partsAssemblyName);

            if (partsAssembly == null)
            {
                // assembly not found
                string errorText = string.Format("The plugin module [{0}] is not found.", partsAssemblyName);
                Logger.Error(errorText);
                throw new Exception(errorText);
            }

            try
            {
                foreach (Type type in partsAssembly.GetTypes())
                {
                    // The first public concrete class implementing IInputPart wins, in GetTypes
                    // order. Loader and activation errors are rethrown as a plain Exception
                    // carrying only the message.
                    if (type.IsClass && type.IsPublic && type.IsAbstract == false
                        && type.GetInterface("Ralvirix.ClientPortal.Workflow.IInputPart") != null)
                    {
                        this.inputPart = (IInputPart)partsAssembly.CreateInstance(type.FullName);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                string errorText = string.Format("Exception occured. {0}", ex.Message);
                Logger.Error(errorText);
                throw new Exception(errorText);
            }

            if (this.inputPart == null)
            {
                // Plugin class not found
                string errorText = string.Format("The plugin module \"{0}\" is not found.", partsAssemblyName);
                Logger.Error(errorText);
                throw new Exception(errorText);
            }

            return this.inputPart;
        }

        #region "Plug-in information acquisition"

        /// <summary>
        /// Get Input Part module name.
        /// </summary>
        /// <param name="rules">Rules object.</param>
        /// <returns>
        /// If this Method normal end, return Input Part module name.
        /// </returns>
        private string GetInputPluginName(Rules rules)
        {
            if (rules.Input == null)
            {
                Logger.Error("Input plug-in is not defined at rule file.");
                throw new Exception("Input plug-in is not defined at rule file.");
            }

            string retName = rules.Input.Type;

            if (string.IsNullOrEmpty(retName))
            {
                Logger.Error("Input plug-in is not defined at rule file.");
                throw new Exception("Input plug-in is not defined at rule file.");
            }

            return retName;
        }

        /// <summary>
        /// Get Input Part option settings.
        /// </summary>
        /// <param name="rules">Rules object.</param>
        /// <returns>
        /// If this Method normal end and get a option settings, return option settings.
        /// </returns>
        private string GetInputPluginOption(Rules rules)
        {
            return rules.Input.Option;
        }

        #endregion
    }
}
