// A small replacement for the Spaghetti graph plug-in (outside code that can't be had),
// written from Discussion's calls only: SpaghettiMachine.LoadFromTextAsset and FindPanelByType,
// Panel.FindSlot, Slot.GetConnectedPanel, GetDataInt and GetDataString.
//
// It reads a plain text graph, one statement a line:
//
//     # a comment (a line whose first non-blank character is '#'); blank lines are ignored too
//     panel <id> <type>              starts a panel: <id> is one word, unique in the file;
//                                    <type> is the rest of the line and may contain spaces
//     slot <name> = <data>           adds a data slot to the panel above; <data> is the rest of the line
//     slot <name> -> <panel id>      adds a slot linked to another panel (defined before or after)
//
// Slot names may contain spaces but not '=' nor "->"; names, types, ids and data are trimmed and
// compared case-sensitively. Example:
//
//     panel start Start
//     slot Start situation -> s1
//     slot Start solution -> f1
//     panel s1 Situation
//     slot Text = The mayor wants the station closer.
//     panel f1 Solution
//     slot Mood modifier = -1
//     slot Delay = 2
//     slot Cost = 3
//     slot Text = Move the station.
//
// A line it cannot read, a slot before any panel, a duplicate panel id or a link to an unknown
// panel throws a FormatException naming the line.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace Spaghetti
{
    public class SpaghettiMachine : MonoBehaviour
    {
        readonly List<Panel> mlPanels = new List<Panel>();

        // Replaces the graph held by this machine with the one read from the asset's text.
        public void LoadFromTextAsset(TextAsset asset)
        {
            if (asset == null) throw new ArgumentNullException("asset");
            var panels = new List<Panel>();
            var byId = new Dictionary<string, Panel>();
            var links = new List<KeyValuePair<Slot, int>>();
            Panel current = null;
            string[] lines = (asset.text ?? string.Empty).Split('\n');
            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i].Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                if (StartsWithWord(line, "panel"))
                {
                    string rest = line.Substring(5).Trim();
                    int space = rest.IndexOfAny(new[] { ' ', '\t' });
                    if (space < 0) throw Error(i, "a panel needs an id and a type");
                    string id = rest.Substring(0, space), type = rest.Substring(space + 1).Trim();
                    if (byId.ContainsKey(id)) throw Error(i, "panel id '" + id + "' is already used");
                    current = new Panel(id, type);
                    byId[id] = current;
                    panels.Add(current);
                }
                else if (StartsWithWord(line, "slot"))
                {
                    if (current == null) throw Error(i, "a slot must follow a panel line");
                    string rest = line.Substring(4);
                    int eq = rest.IndexOf('='), arrow = rest.IndexOf("->", StringComparison.Ordinal);
                    bool isLink = arrow >= 0 && (eq < 0 || arrow < eq);
                    int at = isLink ? arrow : eq;
                    if (at < 0) throw Error(i, "a slot needs '= <data>' or '-> <panel id>'");
                    string name = rest.Substring(0, at).Trim(), value = rest.Substring(at + (isLink ? 2 : 1)).Trim();
                    if (name.Length == 0) throw Error(i, "a slot needs a name");
                    if (isLink && value.Length == 0) throw Error(i, "a link needs a panel id");
                    var slot = new Slot(current, name, isLink ? null : value, isLink ? value : null);
                    current.mlSlots.Add(slot);
                    if (isLink) links.Add(new KeyValuePair<Slot, int>(slot, i));
                }
                else throw Error(i, "expected 'panel', 'slot', a '#' comment or a blank line");
            }
            foreach (var link in links)
            {
                Panel target;
                if (!byId.TryGetValue(link.Key.mstrTargetId, out target))
                    throw Error(link.Value, "no panel has the id '" + link.Key.mstrTargetId + "'");
                link.Key.mTarget = target;
            }
            mlPanels.Clear();
            mlPanels.AddRange(panels);
        }

        // The first panel (in file order) of that type, null if none.
        public Panel FindPanelByType(string type)
        {
            foreach (Panel panel in mlPanels)
                if (panel.mstrType == type) return panel;
            return null;
        }

        static bool StartsWithWord(string line, string word)
        {
            return line.StartsWith(word, StringComparison.Ordinal) && (line.Length == word.Length || char.IsWhiteSpace(line[word.Length]));
        }

        static FormatException Error(int lineIndex, string message)
        {
            return new FormatException("Spaghetti graph, line " + (lineIndex + 1) + ": " + message);
        }
    }

    public class Panel
    {
        internal readonly string mstrId, mstrType;
        internal readonly List<Slot> mlSlots = new List<Slot>();

        internal Panel(string id, string type) { mstrId = id; mstrType = type; }

        // The first slot of that name, null if none.
        public Slot FindSlot(string name)
        {
            foreach (Slot slot in mlSlots)
                if (slot.mstrName == name) return slot;
            return null;
        }
    }

    public class Slot
    {
        internal readonly Panel mPanel;
        internal readonly string mstrName, mstrData, mstrTargetId;
        internal Panel mTarget;

        internal Slot(Panel panel, string name, string data, string targetId)
        {
            mPanel = panel; mstrName = name; mstrData = data; mstrTargetId = targetId;
        }

        // The panel this slot links to, null for a data slot.
        public Panel GetConnectedPanel() { return mTarget; }

        // The slot's data as an integer; throws a FormatException if it is not one (or the slot is a link).
        public int GetDataInt()
        {
            int value;
            if (mstrData != null && int.TryParse(mstrData, NumberStyles.Integer, CultureInfo.InvariantCulture, out value)) return value;
            throw new FormatException("Spaghetti slot '" + mstrName + "' of panel '" + mPanel.mstrId + "' holds no integer: "
                + (mstrData == null ? "it links to '" + mstrTargetId + "'" : "'" + mstrData + "'"));
        }

        // The slot's data as text, null for a link slot.
        public string GetDataString() { return mstrData; }
    }
}
