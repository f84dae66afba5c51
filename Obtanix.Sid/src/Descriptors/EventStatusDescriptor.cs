using System;
using System.Collections.Generic;
using System.Linq;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>An attribute that each event of an event status parameter has.</summary>
    public interface IEventAttributeDescriptor
    {
        ParameterName Name { get; }
    }

    /// <summary>
    /// A parameter that reports the device's active events. Each event is a structure whose field 0
    /// is the event's id and whose next fields are the variable attributes, in order; a constant
    /// attribute's value is fixed for each event id. Commands act on events, such as acknowledging
    /// them.
    /// </summary>
    [Serializable]
    public class EventStatusDescriptor : IParameterDescriptor
    {
        [Serializable]
        public class AttributeDescriptor : IEventAttributeDescriptor
        {
            public ParameterName Name { get; set; }
            public bool IsConstant { get; set; }
        }

        [Serializable]
        public class EventDescriptor
        {
            public int Id { get; set; }

            /// <summary>The values of the constant attributes, by attribute name.</summary>
            public Dictionary<ParameterName, TextValue> ConstantAttributeValues { get; set; } = new Dictionary<ParameterName, TextValue>();
        }

        [Serializable]
        public class CommandDescriptor
        {
            /// <summary>Whether a command is sent for each selected event, or once for all.</summary>
            public enum SelectorType
            {
                EachEvent = 0,
                AllEvents = 1
            }

            public ParameterName Name { get; set; }
            public SelectorType Selector { get; set; }

            /// <summary>Sends the command once for each event, or once for all.</summary>
            public void Execute(Action<CommandDescriptor, int> commandEvent, Action<CommandDescriptor> commandAll, int[] eventIds)
            {
                if (Selector == SelectorType.AllEvents)
                {
                    commandAll(this);
                    return;
                }
                foreach (var eventId in eventIds)
                {
                    commandEvent(this, eventId);
                }
            }
        }

        public ParameterName Name { get; set; }
        public bool IsHidden { get; set; }
        public int ReadSecurityLevel { get; set; }
        public int WriteSecurityLevel { get; set; }
        public List<AttributeDescriptor> Attributes { get; set; } = new List<AttributeDescriptor>();
        public List<EventDescriptor> Events { get; set; } = new List<EventDescriptor>();
        public List<CommandDescriptor> Commands { get; set; } = new List<CommandDescriptor>();

        /// <summary>The field of an event that holds a variable attribute, or -1.</summary>
        public int IndexOfVariableAttribute(IEventAttributeDescriptor attribute)
        {
            var index = Attributes.Where(a => !a.IsConstant).Select(a => a.Name).ToList().IndexOf(attribute.Name);
            return index < 0 ? -1 : index + 1;
        }

        /// <summary>A constant attribute's value for the event, or null when the attribute is variable or the event unknown.</summary>
        public TextValue ConstantAttributeValue(int eventId, IEventAttributeDescriptor attribute)
        {
            var eventDescriptor = Events.FirstOrDefault(e => e.Id == eventId);
            return eventDescriptor != null && eventDescriptor.ConstantAttributeValues.TryGetValue(attribute.Name, out var value) ? value : null;
        }
    }

    /// <summary>Events that the device reports as the bits of one parameter: bit n set means event n is active.</summary>
    [Serializable]
    public class BitVectorDescriptor : IParameterDescriptor
    {
        public ParameterName Name { get; set; }
        public bool IsHidden { get; set; }
        public List<ParameterName> EventNames { get; set; } = new List<ParameterName>();
    }

    /// <summary>The bit fields that share a base parameter.</summary>
    [Serializable]
    public class BitFieldsDescriptor
    {
        public ParameterName BaseParameterName { get; set; }
        public List<ParameterDescriptor> Fields { get; set; } = new List<ParameterDescriptor>();
    }
}
