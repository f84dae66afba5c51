using System;
using System.Collections.Generic;

namespace Obtanix.DataAccess {
    /// <summary>
    /// Helper class to structure updating things in an <see cref="UpdateGroup"/>.
    /// This helper is for maintaining the things using an <see cref="IUpdateValue"/> and the <see cref="IUpdateValue"/>
    /// themselves. Represents a registry where you can register to get updates for a single parameter.
    /// </summary>
    public class UpdateNotificationRegistry : IDisposable {
        /// <summary>
        /// Constructor for using this in an <see cref="UpdateGroup"/>.
        /// </summary>
        /// <param name="parameter"></param>
        /// <param name="users"></param>
        /// <param name="valueUpdated">An action that gets called when a group's parameter has been updated.</param>
        public UpdateNotificationRegistry(IUpdateValue parameter, IEnumerable<object> users, Action<UpdateNotificationRegistry> valueUpdated) {
            _parameter = parameter;
            // Users passed here are not checked for duplicates, unlike in AddUser.
            foreach (object user in users) {
                _parameterUsers.Add(user);
            }
            _valueUpdated = valueUpdated;

            // The subscription lasts until Dispose. Registries that are never disposed keep
            // receiving value updates.
            _parameter.SubscribeValueUpdatedNoImmediateCallback(ParameterUpdated);
        }

        /// <summary>
        /// Constructor for using this in an <see cref="UpdateGroup"/>.
        /// </summary>
        /// <param name="parameter"></param>
        /// <param name="user"></param>
        /// <param name="valueUpdated">An action that gets called when a group's parameter has been updated.</param>
        public UpdateNotificationRegistry(IUpdateValue parameter, object user, Action<UpdateNotificationRegistry> valueUpdated)
            : this(parameter, new object[] { user }, valueUpdated) {
        }

        /// <summary>
        /// Removes the ValueUpdated delegate from the parameter
        /// </summary>
        public void Dispose() {
            // The constructor already dereferences _parameter, so it is non-null here.
            _parameter.ValueUpdated -= ParameterUpdated;
        }

        /// <summary>
        /// Lets the user know if the parameter is being used.
        /// </summary>
        public bool IsBeingUsed {
            get {
                return _parameterUsers.Count > 0;
            }
        }

        /// <summary>
        /// Gets the <see cref="IUpdateValue"/> that this group is keeping track of.
        /// </summary>
        public IUpdateValue Parameter {
            get {
                return _parameter;
            }
        }

        /// <summary>
        /// Adds the passed user to this registry
        /// </summary>
        /// <param name="parameter"></param>
        /// <param name="user"></param>
        /// <returns>True if the parameter is added.</returns>
        public bool AddUser(IUpdateValue parameter, object user) {
            // Matching is by reference, so an equal but distinct parameter object is not accepted.
            if (!ReferenceEquals(_parameter, parameter)) {
                return false;
            }

            // A user is stored once, compared with Equals. The method still returns true when the
            // user was already present.
            if (!_parameterUsers.Contains(user)) {
                _parameterUsers.Add(user);
            }

            return true;
        }

        /// <summary>
        /// Asks the parameter to update its value. This kicks off the updating process.
        /// </summary>
        /// <param name="updateRate">The </param>
        /// <remarks>May not set off any communications if 
        /// the <paramref name="updateRate"/> is not valid for the parameter</remarks>
        public void UpdateValue(int updateRate) {
            if (_parameter != null) {
                _parameter.UpdateValue(updateRate);
            }
        }

        /// <summary>
        /// Removes the passed user from this registry
        /// </summary>
        /// <param name="parameter"></param>
        /// <param name="user"></param>
        /// <returns>True if the parameter and user match the ones kept by this registry.</returns>
        public bool RemoveUser(IUpdateValue parameter, object user) {
            // Returns true for a matching parameter even when the user was not registered. Callers
            // check IsBeingUsed to decide removal.
            if (!ReferenceEquals(_parameter, parameter)) {
                return false;
            }

            // Removes only the first occurrence of the user.
            _parameterUsers.Remove(user);
            return true;
        }

        private void ParameterUpdated(IUpdateValue parameter) {
            // A null callback is allowed and simply skips notification.
            if (_valueUpdated != null) {
                _valueUpdated(this);
            }
        }
        #region Fields

        readonly IUpdateValue _parameter;
        readonly Action<UpdateNotificationRegistry> _valueUpdated;
        readonly List<object> _parameterUsers = new List<object>();
        #endregion
    }
}
