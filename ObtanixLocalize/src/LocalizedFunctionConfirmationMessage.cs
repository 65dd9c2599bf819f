using System;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Localize
{
    /// <summary>
    /// The confirmation message a function asks before it runs, as a translatable text of that
    /// function.
    /// </summary>
    [Serializable]
    public class LocalizedFunctionConfirmationMessage : LocalizedString
    {
        private readonly ParameterName _name;

        public LocalizedFunctionConfirmationMessage(FunctionDescriptor functionDescriptor)
            : base(functionDescriptor.ConfirmationMessage)
        {
            _name = functionDescriptor.Name;
        }

        /// <summary>
        /// The message with no translation key.
        /// </summary>
        public LocalizedFunctionConfirmationMessage(LocalizedFunctionConfirmationMessage other)
            : this(other, null)
        {
        }

        public LocalizedFunctionConfirmationMessage(LocalizedFunctionConfirmationMessage other, string localizationIndex)
            : base(other.DefaultText, localizationIndex)
        {
            _name = other._name;
        }

        /// <summary>
        /// The function's name.
        /// </summary>
        public ParameterName Name
        {
            get { return _name; }
        }

        /// <summary>
        /// Reuses the existing message, and so keeps its key, while the function and its message
        /// are unchanged; otherwise it starts again with no key.
        /// </summary>
        public static LocalizedFunctionConfirmationMessage Get(LocalizedFunctionConfirmationMessage existingMessage, FunctionDescriptor functionDescriptor)
        {
            if (existingMessage != null && existingMessage._name.Equals(functionDescriptor.Name) &&
                existingMessage.DefaultText == (functionDescriptor.ConfirmationMessage ?? string.Empty))
                return existingMessage;

            return new LocalizedFunctionConfirmationMessage(functionDescriptor);
        }
    }
}
