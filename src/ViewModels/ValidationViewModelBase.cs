/*
 * Implements IDataErrorInfo on top of a list of registered PropertyValidation rules. Every
 * PropertyChanged notification except HasErrors revalidates the rules for that property name,
 * stores the messages of failing rules in a dictionary keyed by property name, and then raises
 * HasErrors. The indexer exposes the first message for a property, and Error joins the names of
 * all properties that have messages. ValidateAll rebuilds the whole dictionary from every rule but
 * does not raise HasErrors itself.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;

namespace ALTALIX.Diver.GateSConfigurator.ViewModels
{
    public abstract class ValidationViewModelBase : ViewModelBase, IDataErrorInfo
    {
        private readonly List<PropertyValidation> validations = new List<PropertyValidation>();
        /// <summary>
        /// Property name to messages; a key is added only together with at least one message.
        /// </summary>
        private Dictionary<string, List<string>> errorMessages = new Dictionary<string, List<string>>();

        public string Error
        {
            get
            {
                if (!HasErrors)
                {
                    return null;
                }

                // Each key is appended followed by ", ", and TrimEnd then strips the trailing
                // separator, so keys Name and Port produce "...errors: Name, Port".
                var message = "The following properties still has errors: ";
                foreach (var propertyName in errorMessages.Keys)
                {
                    message += String.Format("{0}, ", propertyName);
                }
                return message.TrimEnd(new char[] { ' ', ',' });
            }
        }

        public string this[string propertyName]
        {
            get
            {
                var result = GetErrors(propertyName);
                // Only the first of several messages for a property is shown through
                // IDataErrorInfo.
                if (result.Count > 0)
                {
                    return result[0];
                }

                return null;
            }
        }

        public bool HasErrors { get { return errorMessages.Count > 0; } }

        protected ValidationViewModelBase()
        {
            // HasErrors is skipped because ValidateProperty raises HasErrors itself; without this
            // check each validation would trigger another one without end.
            this.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName != "HasErrors")
                {
                    ValidateProperty(e.PropertyName);
                }
            };
        }

        public List<string> GetErrors(string propertyName)
        {
            if (errorMessages.ContainsKey(propertyName))
            {
                return errorMessages[propertyName];
            }

            // Unknown or valid properties yield a fresh empty list.
            return new List<string>();
        }

        internal void ValidateAll()
        {
            // Starts from an empty dictionary so messages from rules that now pass are dropped.
            this.errorMessages = new Dictionary<string, List<string>>();
            validations.ForEach(PerformValidation);
        }

        protected PropertyValidation AddValidationFor(Expression<Func<object>> expression)
        {
            // The name comes from the lambda, so () => Port registers rules for "Port".
            return AddValidationFor(GetPropertyName(expression));
        }

        protected PropertyValidation AddValidationFor(string propertyName)
        {
            var validation = new PropertyValidation(propertyName);
            // Several rules may target one property; each failing rule adds its own message.
            validations.Add(validation);
            return validation;
        }

        private void ValidateProperty(string propertyName)
        {
            // Cleared first so fixed errors disappear and rerunning rules does not duplicate
            // messages.
            errorMessages.Remove(propertyName);

            validations.Where(v => v.PropertyName == propertyName)
                .ToList()
                .ForEach(PerformValidation);            
            // Raised after every revalidation, whether or not the error state changed.
            OnPropertyChanged(() => HasErrors);
        }

        private void PerformValidation(PropertyValidation validation)
        {
            if (!validation.IsValid)
            {
                AddErrorMessageForProperty(validation.PropertyName, validation.ErrorMessage);
            }
        }

        private void AddErrorMessageForProperty(string propertyName, string errorMessage)
        {
            if (errorMessages.ContainsKey(propertyName))
            {
                errorMessages[propertyName].Add(errorMessage);
            }
            else
            {
                errorMessages.Add(propertyName, new List<string> { errorMessage });
            }
        }
    }
}
