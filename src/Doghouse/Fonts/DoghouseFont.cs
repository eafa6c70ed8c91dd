/*
 * Draws a text string as a mesh of textured quads, one per glyph, on a UI CanvasRenderer. Each
 * glyph is a sprite from a shared atlas, found by a name built from the font variant prefix and
 * the character. Redraw first prepares the shared material, the atlas lookup and the per-instance
 * buffers, then lays out glyph quads into parallel vertex lists, then pushes them to the mesh. In
 * play mode the layout is rebuilt only when Redraw is called without assumeSameLayout, and the
 * blink and wave animations are applied each frame to a copy of the laid-out positions.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.U2D;
using UnityEngine.UI;

/// <summary>
/// Because this runs in edit mode, Update redraws every editor frame so inspector changes show at
/// once; in play mode frames redraw only while an animation is active.
/// </summary>
[ExecuteInEditMode]
[RequireComponent(typeof(CanvasRenderer))]
public class DoghouseFont : MonoBehaviour {
    /// <summary>
    /// The material, atlas and name lookup are static, so every instance shares them and only the
    /// first instance to get ready fills them.
    /// </summary>
    static private Material textMaterial;
    static private SpriteAtlas textAtlas;
    static private Dictionary<string,Sprite> textSpritesByName;

    [Multiline]
    public string text;

    public bool visible = true;
    public Color color = Color.white;
    /// <summary>
    /// Multiplies glyph sizes, tracking, line spacing and animation offsets, so every layout value
    /// stays a whole multiple of this value.
    /// </summary>
    [Range(1, 4)]
    public int scale = 1;
    /// <summary>
    /// Pixels added after every glyph, scaled; the negative default pulls glyphs together by one
    /// pixel.
    /// </summary>
    [Range(-2, 2)]
    public int tracking = -1;
    public TextAlignment horizontalAlignment = TextAlignment.Center;
    public VerticalAlignment verticalAlignment = VerticalAlignment.Middle;

    [Header("Font")]
    public Variant variant = Variant.Normal;

    [Header("Animation")]
    public AnimationStyle animationStyle = AnimationStyle.Static;
    public float blinkTime = 0.0f;
    /// <summary>
    /// Counts animated play-mode frames and is never reset; blink and wave timing is derived from
    /// it.
    /// </summary>
    private int animationTime = 0;

    /// <summary>
    /// These lists run in parallel, one entry per vertex (four per glyph), and meshDataIndices
    /// holds six triangle indices per glyph.
    /// </summary>
    private List<Vector3> meshDataVertexPositions;
    private List<Vector3> meshDataVertexNormals;
    private List<Vector2> meshDataVertexUVs;
    /// <summary>
    /// Index of the glyph each vertex belongs to, so the animations move all four corners of a
    /// glyph together.
    /// </summary>
    private List<int> meshDataVertexCharacterIndices;
    private List<int> meshDataIndices;
    private Mesh mesh;
    private CanvasRenderer canvasRenderer;

    private void Start() {
        // A zero pivot puts the local origin at the rect's bottom-left corner, which the layout's
        // x and y values are measured from.
        this.GetComponent<RectTransform>().pivot = Vector2.zero;
        this.Redraw();
    }

    private void Update() {
        if(Application.isPlaying == false) {
            this.Redraw();
        } else {
            if(this.DoesAnimate() == true) {
                this.animationTime++;
                // Passing true keeps the base layout, so text changes during play mode only show
                // after an explicit Redraw().
                this.Redraw(true);
            }
        }
    }

    private bool DoesAnimate() {
        if(this.animationStyle != AnimationStyle.Static) {
            return true;
        }
        if(this.blinkTime != 0.0f) {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Clearing the renderer hides the text while disabled; OnEnable rebuilds it.
    /// </summary>
    protected void OnDisable() {
        if(this.canvasRenderer != null) {
            this.canvasRenderer.Clear();
        }
    }

    protected void OnEnable() {
        this.Redraw();
    }

    protected void OnDestroy() {
        if(this.mesh != null) {
            Destroy(this.mesh);
        }
    }

    /// <summary>
    /// With assumeSameLayout set, the previous vertex lists are reused and only the animation and
    /// colour pass runs.
    /// </summary>
    public void Redraw(bool assumeSameLayout = false) {
        if(this.EnsureEverythingIsReady() == true) {
            if(assumeSameLayout == false) {
                this.LayoutCharacters();
            }
            this.UpdateMesh();
        }
    }

    /// <summary>
    /// Returns false only in edit mode when the shared atlas and material have not been set, so
    /// nothing is drawn then.
    /// </summary>
    private bool EnsureEverythingIsReady() {
        this.canvasRenderer = this.GetComponent<CanvasRenderer>();

        if(textMaterial == null || textAtlas == null) {
            if(Application.isPlaying == true) {
                textAtlas = Global.Sprites.alphabet;
                textMaterial = new Material(Global.Sprites.fontMaterial);
            } else {
                return false;
            }
        }
        // A Unity object compares equal to null once destroyed, so the lookup is rebuilt when its
        // first sprite no longer exists.
        if(textSpritesByName == null || textSpritesByName.First().Value == null) {
            Sprite[] sprites = new Sprite[textAtlas.spriteCount];
            textAtlas.GetSprites(sprites);
            textSpritesByName = new Dictionary<string, Sprite>();
            foreach(Sprite sprite in sprites) {
                // Stripping "(Clone)" lets the keys match the plain names built in
                // CharactersForText.
                textSpritesByName[sprite.name.Replace("(Clone)", string.Empty)] = sprite;
            }
        }
        if(textMaterial.mainTexture == null) {
            // All glyphs are drawn with one material, so the texture of whichever sprite comes
            // first serves for all of them.
            Sprite anySprite = textSpritesByName.First().Value;
            if(Application.isPlaying == true) {
                if(anySprite != null) {
                    textMaterial.mainTexture = anySprite.texture;
                } else {
                    textMaterial.mainTexture = null;
                }
            }
        }

        if(this.meshDataVertexPositions == null) {
            this.meshDataVertexPositions = new List<Vector3>();
            this.meshDataVertexNormals = new List<Vector3>();
            this.meshDataVertexUVs = new List<Vector2>();
            this.meshDataVertexCharacterIndices = new List<int>();
            this.meshDataIndices = new List<int>();
        }

        if(this.mesh == null) {
            this.mesh = new Mesh();
        }

        return true;
    }

    private void LayoutCharacters() {
        string t = this.text;
        if(t == null) {
            t = string.Empty;
        }
        // Upper-casing first means letters usually reach NameForCharacter as capitals and resolve
        // to their bare lowercase sprite name, e.g. 'a' becomes "A" and then "a".
        t = t.ToUpper();
        
        // A hidden label lays out as one empty line, so the mesh ends up with no quads rather than
        // keeping stale ones.
        if(this.visible == false) {
            t = string.Empty;
        }
        
        // A '|' breaks a line exactly like '\n'.
        string[] lines = t.Split('\n', '|');
        Character[][] lineCharacters = lines.Select(s => this.CharactersForText(textSpritesByName, s)).ToArray();

        RectTransform rectTransform = this.GetComponent<RectTransform>();
        int glyphIndex = 0;
        this.meshDataVertexPositions.Clear();
        this.meshDataVertexNormals.Clear();
        this.meshDataVertexUVs.Clear();
        this.meshDataVertexCharacterIndices.Clear();
        this.meshDataIndices.Clear();

        // Per-variant metrics in unscaled pixels: leading is the distance between line tops, and
        // height and width feed the vertical centring below.
        int fontWidth = 25;
        int fontLeading = 16;
        int fontHeight = 25;
        if(this.variant == Variant.New) {
            fontWidth = 13;
            fontLeading = 16;
            fontHeight = 13;
        } else if(this.variant == Variant.NewOutline) {
            fontWidth = 16;
            fontLeading = 19;
            fontHeight = 16;
        } else if(this.variant == Variant.Small) {
            fontWidth = 12;
            fontLeading = 14;
            fontHeight = 10;
        }

        for(int lineIndex=0; lineIndex<lineCharacters.Length; lineIndex++) {
            Character[] characters = lineCharacters[lineIndex];
            int lineWidth = 0;
            foreach(Character character in characters) {
                // The sum includes tracking after the last glyph too, e.g. three 10-pixel glyphs
                // at tracking -1 and scale 1 give 27.
                lineWidth += character.width + this.tracking * this.scale;
            }
            int x = 0;
            if(this.horizontalAlignment == TextAlignment.Left) {
                x = 0;
            } else if(this.horizontalAlignment == TextAlignment.Center) {
                // Integer halving, e.g. a 100-wide rect and a 27-wide line give 50 - 13 = 37.
                x = Mathf.RoundToInt(rectTransform.rect.width / 2.0f) - lineWidth / 2;
            } else {
                x = Mathf.RoundToInt(rectTransform.rect.width) - lineWidth;
            }
            // E.g. Normal font, scale 1, two lines: 2*16 + (25-16)/2 = 32 + 4 = 36.
            int blockHeight = lineCharacters.Length * fontLeading * this.scale + (fontHeight - fontLeading) * this.scale / 2;
            int y = -(lineIndex * fontLeading * this.scale) + (lineCharacters.Length - 1) * (fontLeading/2) * this.scale - (fontWidth * this.scale) / 2;
            if(this.verticalAlignment == VerticalAlignment.Bottom) {
                y = y + blockHeight / 2;
            } else if(this.verticalAlignment == VerticalAlignment.Middle) {
                y = y + Mathf.RoundToInt(rectTransform.rect.height / 2.0f);
            } else {
                y = y + Mathf.RoundToInt(rectTransform.rect.height) - blockHeight / 2;
            }
            

            foreach(Character character in characters) {
                // A character with no sprite adds no quad but still advances x by its width, so it
                // acts as a space.
                if(character.sprite != null) {
                    int vertexIndex = this.meshDataVertexPositions.Count;
                    // Corners are added top-left, top-right, bottom-left, bottom-right, and the
                    // UVs and triangle indices below rely on that order.
                    this.meshDataVertexPositions.Add(new Vector3(x, y + character.height, 0.0f));
                    this.meshDataVertexPositions.Add(new Vector3(x + character.width, y + character.height, 0.0f));
                    this.meshDataVertexPositions.Add(new Vector3(x, y, 0.0f));
                    this.meshDataVertexPositions.Add(new Vector3(x + character.width, y, 0.0f));
                    this.meshDataVertexNormals.Add(new Vector3(0.0f, 0.0f, -1.0f));
                    this.meshDataVertexNormals.Add(new Vector3(0.0f, 0.0f, -1.0f));
                    this.meshDataVertexNormals.Add(new Vector3(0.0f, 0.0f, -1.0f));
                    this.meshDataVertexNormals.Add(new Vector3(0.0f, 0.0f, -1.0f));
                    Rect textureRect = character.sprite.textureRect;
                    float textureWidth = character.sprite.texture.width;
                    float textureHeight = character.sprite.texture.height;
                    // UVs are the sprite's pixel rect within the atlas texture divided by the
                    // texture size, giving values from 0 to 1.
                    this.meshDataVertexUVs.Add(new Vector2(textureRect.xMin / textureWidth, textureRect.yMax / textureHeight));
                    this.meshDataVertexUVs.Add(new Vector2(textureRect.xMax / textureWidth, textureRect.yMax / textureHeight));
                    this.meshDataVertexUVs.Add(new Vector2(textureRect.xMin / textureWidth, textureRect.yMin / textureHeight));
                    this.meshDataVertexUVs.Add(new Vector2(textureRect.xMax / textureWidth, textureRect.yMin / textureHeight));
                    this.meshDataVertexCharacterIndices.Add(glyphIndex);
                    this.meshDataVertexCharacterIndices.Add(glyphIndex);
                    this.meshDataVertexCharacterIndices.Add(glyphIndex);
                    this.meshDataVertexCharacterIndices.Add(glyphIndex);
                    // Two triangles, (0,1,2) and (1,2,3), cover the quad.
                    this.meshDataIndices.Add(vertexIndex + 0);
                    this.meshDataIndices.Add(vertexIndex + 1);
                    this.meshDataIndices.Add(vertexIndex + 2);
                    this.meshDataIndices.Add(vertexIndex + 1);
                    this.meshDataIndices.Add(vertexIndex + 2);
                    this.meshDataIndices.Add(vertexIndex + 3);
                }

                x += Mathf.CeilToInt(character.width) + this.tracking * this.scale;
                // The glyph counter runs across all lines and counts glyphs without sprites, so a
                // wave carries on from one line into the next.
                glyphIndex++;
            }
        }
    }

    private void UpdateMesh() {
        if(!this.mesh) {
            return;
        }

        List<Vector3> meshDataVertexPositions = this.meshDataVertexPositions;
        if(this.DoesAnimate() == true && Application.isPlaying == true) {
            // Offsets go into a copy so the base layout stays untouched and each frame starts
            // again from unanimated positions.
            meshDataVertexPositions = meshDataVertexPositions.ToList(); // Copy the list
            if(this.blinkTime != 0.0f) {
                // Dividing by 60 treats each Update as one sixtieth of a second, making blinkTime
                // a period in seconds; with blinkTime 1, frames 30 to 59 of every 60 collapse
                // every vertex to the origin, hiding the text.
                float blinkValue = (this.animationTime / 60.0f) / this.blinkTime;
                blinkValue = blinkValue % 1.0f;
                if(blinkValue >= 0.5f) {
                    for(int i=0; i<meshDataVertexPositions.Count; i++) {
                        meshDataVertexPositions[i] = new Vector3(0.0f, 0.0f, 0.0f);
                    }
                }
            }
            switch(this.animationStyle) {
                case AnimationStyle.SineWave: {
                    for(int i=0; i<meshDataVertexPositions.Count; i++) {
                        // Neighbouring glyphs differ by 0.8 radians and the wave moves 0.1 radians
                        // per frame; rounding sin*2 gives steps from -2 to 2, times scale.
                        float angle = this.meshDataVertexCharacterIndices[i]* 0.8f - this.animationTime * 0.1f;
                        float offset = Mathf.Sin(angle) * 2.0f;
                        offset = Mathf.Round(offset) * this.scale;
                        meshDataVertexPositions[i] += new Vector3(0.0f, offset);
                    }
                }
                break;

                case AnimationStyle.MexicanWave: {
                    // The period is the raw text length plus five, so the wave pauses for a few
                    // steps before starting over.
                    int cycle = (this.text == null ? 0 : this.text.Length) + 5;
                    int active = (this.animationTime / 4) % cycle;
                    for(int i=0; i<meshDataVertexPositions.Count; i++) {
                        int index = this.meshDataVertexCharacterIndices[i];
                        // d is how many steps a glyph lags the active position, wrapped into 0 to
                        // cycle-1; e.g. for "HI" (cycle 7) at animationTime 8, active is 2, glyph
                        // 0 rises 2 and glyph 1 rises 3.
                        int d = active - index;
                        if(d<0) {
                            d += cycle;
                        }
                        if(d <= 1) {
                            meshDataVertexPositions[i] += new Vector3(0.0f, 3.0f * this.scale);
                        } else if(d <= 2) {
                            meshDataVertexPositions[i] += new Vector3(0.0f, 2.0f * this.scale);
                        } else if(d <= 3) {
                            meshDataVertexPositions[i] += new Vector3(0.0f, 1.0f * this.scale);
                        }
                    }
                }
                break;
            }
        }

        List<Color> vertexColors = new List<Color>();
        for(int i=0; i<meshDataVertexPositions.Count; i++) {
            vertexColors.Add(this.color);
        }

        // Clearing first drops the old index buffer, so setting fewer vertices than before does
        // not leave indices pointing past them.
        this.mesh.Clear();
        this.mesh.SetVertices(meshDataVertexPositions);
        this.mesh.SetNormals(this.meshDataVertexNormals);
        this.mesh.SetUVs(0, meshDataVertexUVs);
        this.mesh.SetColors(vertexColors);
        this.mesh.SetIndices(this.meshDataIndices.ToArray(), MeshTopology.Triangles, 0);
        this.canvasRenderer.SetMesh(mesh);
        this.canvasRenderer.SetMaterial(textMaterial, null);
    }

    /// <summary>
    /// Width and height are already multiplied by scale; a glyph with no sprite keeps height 0 and
    /// a width of five scaled pixels.
    /// </summary>
    private struct Character {
        public char character;
        public Sprite sprite;
        public int width;
        public int height;
    }

    public enum Variant {
        Normal = 0,
        New = 1,
        NewOutline = 2,
        Small = 3,
    }

    public enum VerticalAlignment {
        Top = 0,
        Middle = 1,
        Bottom = 2,
    }

    public enum AnimationStyle {
        Static = 0,
        SineWave = 1,
        MexicanWave = 2,
    }

    /// <summary>
    /// The variant picks the sprite name prefix, with Normal and any other value using
    /// "text_doghouse_"; sprite sizes are rounded up to whole pixels before scaling.
    /// </summary>
    private Character[] CharactersForText(Dictionary<string,Sprite> spritesByName, string text) {
        List<Character> characters = new List<Character>();
        foreach(char c in text.ToCharArray()) {
            Character character = new Character();
            character.character = c;

            string name;
            if(this.variant == Variant.New) {
                name = "text_new_" + this.NameForCharacter(c);
            } else if(this.variant == Variant.NewOutline) {
                name = "text_newoutline_" + this.NameForCharacter(c);
            } else if(this.variant == Variant.Small) {
                name = "text_small_" + this.NameForCharacter(c);
            } else {
                name = "text_doghouse_" + this.NameForCharacter(c);
            }

            Sprite sprite = null;
            bool foundSprite = spritesByName.TryGetValue(name, out sprite);
            if(foundSprite && sprite != null) {
                character.sprite = sprite;
                character.width = this.scale * Mathf.CeilToInt(character.sprite.rect.width);
                character.height = this.scale * Mathf.CeilToInt(character.sprite.rect.height);
            } else {
                character.sprite = null;
                character.width = this.scale * 5;
            }
            characters.Add(character);
        }
        return characters.ToArray();
    }

    /// <summary>
    /// Punctuation maps to spelled-out names; for any other character, a lowercase letter becomes
    /// "lower_" plus itself, and anything else is lower-cased invariantly, so 'B' gives "b" and '7'
    /// gives "7".
    /// </summary>
    private string NameForCharacter(char character) {
        if(character == '&') {
            return "ampersand";
        } else if(character == '\'') {
            return "apostrophe";
        } else if(character == '*') {
            return "asterisk";
        } else if(character == '@') {
            return "at";
        } else if(character == '\\') {
            return "backslash";
        } else if(character == '(') {
            return "bracketopen";
        } else if(character == ')') {
            return "bracketclose";
        } else if(character == '^') {
            return "caret";
        } else if(character == ':') {
            return "colon";
        } else if(character == ',') {
            return "comma";
        } else if(character == '{') {
            return "curlybraceopen";
        } else if(character == '}') {
            return "curlybraceclose";
        } else if(character == '$') {
            return "dollar";
        } else if(character == '"') {
            return "doublequote";
        } else if(character == '=') {
            return "equals";
        } else if(character == '!') {
            return "exclamation";
        } else if(character == '/') {
            return "forwardslash";
        } else if(character == '>') {
            return "greaterthan";
        } else if(character == '#') {
            return "hash";
        } else if(character == '-') {
            return "hyphen";
        } else if(character == '<') {
            return "lessthan";
        } else if(character == '%') {
            return "percent";
        } else if(character == '|') {
            return "pipe";
        } else if(character == '+') {
            return "plus";
        } else if(character == '£') {
            return "pound";
        } else if(character == '?') {
            return "question";
        } else if(character == ';') {
            return "semicolon";
        } else if(character == '[') {
            return "squarebracketopen";
        } else if(character == ']') {
            return "squarebracketclose";
        } else if(character == '.') {
            return "stop";
        } else if(character == '~') {
            return "tilde";
        } else if(character == '_') {
            return "underscore";
        } else if(character == 'Å') {
            return "a_ring";
        } else if(character == 'å') {
            return "lower_a_ring";
        } else {
            if(character.ToString() == character.ToString().ToLowerInvariant() && character.ToString() != character.ToString().ToUpperInvariant()) {
                return "lower_" + character;
            }
            return character.ToString().ToLowerInvariant();
        }
    }
}
