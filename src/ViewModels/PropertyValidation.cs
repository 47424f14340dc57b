/*
 * Builds one property's validation rule fluently: the constructor names the property, When sets a
 * predicate that signals failure, and Show sets its message; IsValid then evaluates the predicate
 * on each read.
 */
using System;

namespace ALTALIX.Diver.GateSConfigurator.ViewModels
{
    public class PropertyValidation
    {
        private readonly string propertyName;
        private Func<bool> validationCriteria;
        private string errorMessage;

        public string PropertyName
        {
            get
            {
                return this.propertyName;
            }
        }

        public string ErrorMessage
        {
            get
            {
                // An unset message reads as an empty string, never null.
                return (this.errorMessage ?? String.Empty);
            }
        }

        internal bool IsValid
        {
            get
            {
                if (this.validationCriteria == null)
                {
                    return true;
                }
                // The criteria describes the failing case, so a true result makes the property
                // invalid.
                return !this.validationCriteria();
            }
        }

        public PropertyValidation(string propertyName)
        {
            this.propertyName = propertyName;
        }

        /// <summary>
        /// Returns this for chaining; passing null leaves the criteria unset, so a later call won't
        /// throw.
        /// </summary>
        public PropertyValidation When(Func<bool> validationCriteria)
        {
            if (this.validationCriteria != null)
            {
                throw new InvalidOperationException("You can only set the validation criteria once.");
            }
            this.validationCriteria = validationCriteria;
            return this;
        }

        public PropertyValidation Show(string errorMessage)
        {
            if (this.errorMessage != null)
            {
                throw new InvalidOperationException("You can only set the message once.");
            }
            this.errorMessage = errorMessage;
            return this;
        }
    }
}
