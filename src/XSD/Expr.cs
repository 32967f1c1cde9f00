/*
 * Defines a form element that draws itself as a coloured box on a design surface and can be moved
 * and resized with the mouse. It also defines static KPP string checks that return an error
 * message, or null when the value passes. A box places a TextBox at its own coordinates and reads
 * back that TextBox's text. Hit testing for resizing uses the marker rectangles from the last
 * selected draw, so drawing must come before getDragKind.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using CommonLib.XSD.forms;
using System.Xml.Schema;

namespace CommonLib.XSD
{
    [Serializable]
    public class Expr
    {
        private const int markerSize = 4;

        protected string name;
        /// <summary>
        /// Excluded from binary serialization, so after deserializing, Value reports "no data"
        /// until AddControl runs again.
        /// </summary>
        [NonSerialized]
        protected Control control;        
        public CustomNodeType NodeType;

        /// <summary>
        /// Resize handles: index 0 is right-middle, 1 is bottom-right and 2 is bottom-middle;
        /// getDragKind depends on this order.
        /// </summary>
        private System.Drawing.Rectangle[] markers = new System.Drawing.Rectangle[3];
        [NonSerialized]
        private DragKind dragKind = DragKind.None;
        /// <summary>
        /// Distance from the box origin to the grab point, kept so Move does not jump the box to
        /// the cursor.
        /// </summary>
        private int ofsX;
        private int ofsY;
        private Color backColor;
                       
        public string Value { get { return (control==null)?"no data": (control as TextBox).Text; } }
        /// <summary>
        /// The number is parsed from the text after the first four characters, so "Page3" gives 3;
        /// an empty or whitespace name gives -1.
        /// </summary>
        public int PageIndex { get { return string.IsNullOrWhiteSpace(this.PageName) ? -1 : int.Parse(this.PageName.Substring(4)); } }
        public string PageName { get ; set; }
        public string XPath { get; set; }
        public string Text { get; set; }
        public bool Selected { get; set; }
        public int X { get; set; }
        public int Y { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }

        public Color BackColor
        {
            get
            {
                return backColor;
            }
            set
            {
                backColor = value;
            }
        }

        public Expr(int x, int y, string pagename, string name)
        {
            this.name = name;
            this.Width = 75;
            this.Height = 25;
            this.BackColor = Color.Wheat;
            this.X = x;
            this.Y = y;
            Random r = new Random();
            // A random number from 0 to 9999 serves as the caption until XPath is set.
            this.Text = r.Next(10000).ToString();
            this.NodeType = CustomNodeType.None;
            this.PageName = pagename;
        }

        public virtual Control AddControl()
        {
            // The TextBox takes position, width and name from the element, but not its height.
            control = new TextBox();
            TextBox tb = (control as TextBox);
            tb.Left = this.X;
            tb.Top =this.Y;
            tb.Width = this.Width;
            tb.Name = this.name;
            tb.Text = Path.GetRandomFileName();
            return control;
        }
        public void Init()
        {
        }
        protected void DrawMarkers(Graphics gr) 
        {
            // Markers are only computed here, so before the first selected draw they are empty
            // rectangles at the origin and no hit test matches.
            recalculateMarkers();

            gr.FillRectangles(Brushes.Blue, markers); 
        }
        private void recalculateMarkers()
        {
            // Example with X=10, Y=20, Width=75, Height=25: marker 2 is at (45,41), marker 1 at
            // (81,41) and marker 0 at (81,30); the halves use integer division.
            markers[2] = new System.Drawing.Rectangle(X + (Width - markerSize) / 2, Y + Height - markerSize, markerSize, markerSize); 
            markers[1] = new System.Drawing.Rectangle(X + (Width - markerSize), Y + Height - markerSize, markerSize, markerSize); 
            markers[0] = new System.Drawing.Rectangle(X + Width - markerSize, Y + (Height - markerSize) / 2, markerSize, markerSize); 
        }

        private int getMarkerIntersectIndex(int x, int y)
        {
            int index = -1;

            // The first marker containing the point wins, and -1 means no marker.
            for (int i = 0; i < this.markers.Length; i++) 
            {
                if (markers[i].Contains(x, y)) 
                {
                    index = i;
                    break;
                }
            }
            return index;
        }
        /// <summary>
        /// The result is also stored in dragKind, so the last hit test is kept on the object.
        /// </summary>
        public DragKind getDragKind(int x, int y)
        {
            switch (getMarkerIntersectIndex(x, y)) 
            {
                case 0: this.dragKind = DragKind.Hor;break;
                case 1: this.dragKind = DragKind.Diag;break;
                case 2: this.dragKind = DragKind.Ver;break;
                default: this.dragKind = DragKind.None;break;
            }
            return this.dragKind;
        }
       
        public bool Contains(int x, int y)
        {
            Rectangle r = new Rectangle(X, Y, Width, Height);
            return r.Contains(x, y);
        }
        public virtual void Draw(Graphics gg)
        {
            using (SolidBrush brush = new SolidBrush(BackColor)) gg.FillRectangle(brush,X,Y,Width,Height);
            using (Font font = new Font("Arial", 8))
            {
                // A set XPath replaces the caption and is drawn in green instead of blue.
                if (string.IsNullOrWhiteSpace(XPath))
                    gg.DrawString(this.Text, font, Brushes.Blue,X,Y);
                else
                    gg.DrawString(XPath , font, Brushes.Green,X,Y);
            }
                
            if (this.Selected)
                DrawMarkers(gg);
        }

        /// <summary>
        /// Call on mouse down before Move; with X=10 and a click at x=15, ofsX is 5.
        /// </summary>
        public void GenerateOffsetCoords(int x, int y)
        {
            ofsX = x - X;
            ofsY = y - Y;
        }
        public void Move(int x, int y)
        {
            // Continuing the example, Move(40, ...) sets X to 35, so the grab point stays under
            // the cursor.
            this.X = x - this.ofsX;
            this.Y = y - this.ofsY;
        }

      


    }
    [Serializable]
    public class ExprTextbox : Expr
    {
        public ExprTextbox(int x, int y, string pagename, string name): base(x, y, pagename, name)
        {
            
        }

       
    }
    public class XmlSchemaFacetCustomYear : XmlSchemaFacet
    {
        //делам дополнительную фасетку для проверки года
    }
    public class XmlSchemaFacetInnFL : XmlSchemaFacet
    {
        //делаем собственную фасетку для проверки контрольного разряда ИННФЛ
        
    }
    public class XmlSchemaFacetInnUL : XmlSchemaFacet
    {
        //делаем собственную фасетку для проверки контрольного разряда ИННЮЛ

    }
    
    public class XmlSchemaFacetKpp50 : XmlSchemaFacet
    {
        //проверка КПП, чтобы не было значения 50 в 5-6 разрядах

        public static string check(string s)
        {
            //делаем сперва стандартные фасетки
            string str = XmlSchemaFacetKpp.check(s);
            // The base check ensures the length is 9, so the Substring below cannot run past the
            // end.
            if (str != null) return str;

            // Characters at index 4 and 5 are the fifth and sixth; for "770750001" they are "50"
            // and the value is rejected.
            string rr = s.Substring(4, 2);
            if (rr.Equals("50"))
                    return "КПП: 5 и 6 разряды не должны содержать значение 50";
            else
                return null;
          
        }
    }
    public class XmlSchemaFacetKpp : XmlSchemaFacet
    {
        //КПП: 4 цифры, 2 цифры или заглавные латинские буквы, 3 цифры
        public static string check(string s)
        {
            // The length check comes first so that wrong lengths get their own message before the
            // pattern check.
            if (s.Length != 9)
                return "Должна быть длина 9 знаков";

            // For example, "7707AB001" passes, but lowercase letters in the middle pair fail.
            if (!System.Text.RegularExpressions.Regex.IsMatch(s, @"^\d{4}[\dA-Z]{2}\d{3}$"))
                return "Должно быть 4 цифры, 2 цифры или заглавные латинские буквы, 3 цифры";

            return null;
        }
    }
    public class XmlSchemaFacetKppPfr : XmlSchemaFacet
    { 
        //КПП ПФР
        public static string check(string s)
        {
            
            if (s.Length != 9)
                return "Должна быть длина 9 знаков";
            
            // The pattern has no anchors, but with the length already fixed at 9, any match means
            // all nine characters are digits.
            string pattern = @"\d{9}";
            System.Text.RegularExpressions.Regex rg = new System.Text.RegularExpressions.Regex(pattern);
            if (!rg.IsMatch(s)) 
            {
                return "Должно быть 9 цифр";
            }
           
            return null;
        }
    }
    public class XmlSchemaFacetRosstatDecimal : XmlSchemaFacet
    {
        //Росстат Деньги
    }
   
}
