/*
 * One atom of a residue: read from a line of a residue template in structureFile/ and written
 * back as one fixed-column PDB ATOM/HETATM line. A template line holds, separated by blanks:
 * record name, atom name, residue name, x, y, z, atom type and partial charge, for example
 * "HETATM C1 BGC 0.000 0.000 0.000 CC3162 0.34". Entry is a struct: Node copies its entry
 * array with Clone() and the callers change array elements in place.
 */
using System;
using System.Globalization;

namespace CarbApp
{
    public struct Entry
    {
        private string record;
        private int id;
        private string atomName;
        private string nodeAbbrev;
        private int resNo;
        // Kept as separate values so that copies of an entry never share coordinates.
        private double x;
        private double y;
        private double z;
        private string atomType;
        private double charge;
        private string line;

        public Entry(string templateLine)
        {
            string[] fields = templateLine.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            record = fields[0];
            atomName = fields[1];
            nodeAbbrev = fields[2];
            x = double.Parse(fields[3], CultureInfo.InvariantCulture);
            y = double.Parse(fields[4], CultureInfo.InvariantCulture);
            z = double.Parse(fields[5], CultureInfo.InvariantCulture);
            atomType = fields.Length > 6 ? fields[6] : getElement(atomName);
            charge = fields.Length > 7 ? double.Parse(fields[7], CultureInfo.InvariantCulture) : 0.0;
            id = 0;
            resNo = 0;
            line = templateLine;
        }

        public string getAtomName()
        {
            return atomName;
        }

        public void setAtomName(string name)
        {
            atomName = name;
        }

        /// Returns a new array of x, y, z each time; changing it does not move the atom.
        public double[] getXYZpos()
        {
            return new double[] { x, y, z };
        }

        public void setXYZpos(double[] position)
        {
            x = position[0];
            y = position[1];
            z = position[2];
        }

        public string getNodeAbbrev()
        {
            return nodeAbbrev;
        }

        public void updateNodeAbbrev(string abbrev)
        {
            nodeAbbrev = abbrev;
        }

        public void updateIdAndRes(int atomId, int residueNumber)
        {
            id = atomId;
            resNo = residueNumber;
        }

        public int getId()
        {
            return id;
        }

        public int getResNo()
        {
            return resNo;
        }

        public string getAtomType()
        {
            return atomType;
        }

        public double getCharge()
        {
            return charge;
        }

        public void addCharge(double amount)
        {
            charge += amount;
        }

        public double distanceTo(Entry other)
        {
            return Math.Sqrt((x - other.x) * (x - other.x) + (y - other.y) * (y - other.y) + (z - other.z) * (z - other.z));
        }

        /// Element symbol: the first letter of the atom name (C, H, N, O, P, S).
        public static string getElement(string name)
        {
            return name.TrimStart('0', '1', '2', '3', '4', '5', '6', '7', '8', '9').Substring(0, 1);
        }

        /// Rebuilds the PDB line from the current name, numbers and coordinates.
        public void updateXYZ()
        {
            // Names shorter than four characters start in column 14, as PDB does for one-letter elements.
            string name = atomName.Length < 4 ? " " + atomName : atomName;
            line = String.Format(CultureInfo.InvariantCulture,
                "{0,-6}{1,5} {2,-4} {3,-4} {4,4}    {5,8:F3}{6,8:F3}{7,8:F3}{8,6:F2}{9,6:F2}      {10,-4}{11,2}",
                record, id % 100000, name, nodeAbbrev, resNo % 10000, x, y, z, 1.0, 0.0, "CARB", getElement(atomName));
        }

        public string getLine()
        {
            return line;
        }

        public string toString()
        {
            return record + " " + id + " " + atomName + " " + nodeAbbrev + " " + resNo + " "
                   + x.ToString(CultureInfo.InvariantCulture) + " " + y.ToString(CultureInfo.InvariantCulture) + " " + z.ToString(CultureInfo.InvariantCulture);
        }
    }
}
