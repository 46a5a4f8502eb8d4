/*
 * Groups CheckBoxes so they act as radio buttons. Adding a box sets its Group to this group, so
 * its clicks go through the group, and removing a box clears its Group. List exposes the members.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ACPlus.GUI
{
    public class RadioGroup
    {
        List<CheckBox> _list;

        public RadioGroup(params CheckBox[] list)
        {
            _list = new List<CheckBox>();
            // Unlike Add, the constructor does not reject a box passed twice.
            for (int i = 0; i < list.Length; i++)
            {
                _list.Add(list[i]);
                list[i].Group = this;
            }
        }

        public void Add(CheckBox checkBox)
        {
            if (_list.Contains(checkBox)) throw new ArgumentException("Group already contains the checkbox '" + checkBox.Name + "'");

            _list.Add(checkBox);

            checkBox.Group = this;
        }

        public void Remove(CheckBox checkBox)
        {
            if (!_list.Contains(checkBox)) throw new ArgumentException("Group does not contain the checkbox '" + checkBox.Name + "'");

            _list.Remove(checkBox);

            checkBox.Group = null;
        }

        public ReadOnlyCollection<CheckBox> List
        {
            get
            {
                // A read-only wrapper over the live list, so it reflects later adds and removes.
                return new ReadOnlyCollection<CheckBox>(_list);
            }
        }
    }
}
