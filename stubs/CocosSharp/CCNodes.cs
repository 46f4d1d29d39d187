// Stand-in for the CocosSharp node tree (CCNode, CCScene, CCLayer, CCLayerColor, CCSprite, CCLabel,
// CCDrawNode). Nothing is rendered: the tree stays in memory, and draw nodes record the lines drawn
// into them, so the practice screen's own logic can be observed.
using System.Collections.Generic;

namespace CocosSharp
{
    public class CCNode
    {
        public List<CCNode> Children { get; } = new List<CCNode>();

        public float PositionX { get; set; }
        public float PositionY { get; set; }
        public float Scale { get; set; } = 1f;

        public void AddChild(CCNode child)
        {
            Children.Add(child);
        }

        public void RemoveAllChildren(bool cleanup)
        {
            Children.Clear();
        }
    }

    public class CCScene : CCNode
    {
        public CCGameView GameView { get; }

        public CCScene(CCGameView gameView)
        {
            GameView = gameView;
        }
    }

    public class CCLayer : CCNode
    {
    }

    public class CCLayerColor : CCLayer
    {
        public CCColor4B Color { get; }
        public byte Opacity { get; set; }

        public CCLayerColor(CCColor4B color)
        {
            Color = color;
            Opacity = color.A;
        }
    }

    public class CCSprite : CCNode
    {
        public string TextureName { get; }

        public CCSprite(string textureName)
        {
            TextureName = textureName;
        }
    }

    public class CCLabel : CCNode
    {
        public string Text { get; }
        public CCColor3B Color { get; set; }

        public CCLabel(string text, string fontName, float fontSize)
        {
            Text = text;
        }
    }

    /// <summary>
    /// Records every line drawn into it. The practice loops draw from background threads while the
    /// UI thread may read or replace the node, so the record is locked.
    /// </summary>
    public class CCDrawNode : CCNode
    {
        public struct Line
        {
            public CCPoint From;
            public CCPoint To;
            public float Width;
            public CCColor4F Color;
            public CCLineCap LineCap;
        }

        private readonly List<Line> lines = new List<Line>();

        /// <summary>A copy of the lines drawn so far, in drawing order.</summary>
        public List<Line> Lines
        {
            get
            {
                lock (lines)
                {
                    return new List<Line>(lines);
                }
            }
        }

        public void DrawLine(CCPoint from, CCPoint to, float lineWidth, CCColor4B color, CCLineCap lineCap = CCLineCap.Butt)
        {
            DrawLine(from, to, lineWidth, new CCColor4F(color.R / 255f, color.G / 255f, color.B / 255f, color.A / 255f), lineCap);
        }

        public void DrawLine(CCPoint from, CCPoint to, float lineWidth, CCColor4F color, CCLineCap lineCap = CCLineCap.Butt)
        {
            lock (lines)
            {
                lines.Add(new Line { From = from, To = to, Width = lineWidth, Color = color, LineCap = lineCap });
            }
        }
    }
}
