/*
 * Loads a comma-separated table of particle constants from a text asset into a case-insensitive
 * dictionary keyed by particle type, then answers per-type lookups of name, charge, colour, sprite
 * and texture. LoadData must run before any getter, because until then the dictionary is empty and
 * every lookup logs a message and returns null, zero or a default asset. The rows are first copied
 * into a 2D string grid, and CreateDataStructureFromCsvData turns each data row into a
 * ParticleTypeConstants, loading its sprite and texture from Resources. The material and scale
 * lookups return the same value whatever the type.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.Assertions;

public class ParticleConstantsManager : MonoBehaviour
{


    public bool DataReady = false;
    public TextAsset ParticleConstantsDataFile;
    // because the textures will likely be the same for missing detectors, we can use 1 throughout
    public Sprite DefaultSprite;
    public Texture DefaultTexture;
    public Material DefaultMaterial;
    /// <summary>
    /// Magenta at 20% alpha, set in Start and returned by GetColorByParticleType for types that are
    /// not in the dictionary.
    /// </summary>
    private Color _defaultColor;
    /// <summary>
    /// Scratch colour reused for every CSV row; because Color is a struct, assigning it to a
    /// ParticleTypeConstants copies it, so later rows do not change entries already stored.
    /// </summary>
    private Color _thisColor;

    public ParticleTypeConstants[] ParticlesConstantData = {};


    /// <summary>
    /// OrdinalIgnoreCase means keys that differ only in letter case find the same entry.
    /// </summary>
    public Dictionary<string, ParticleTypeConstants> ParticleConstantDataByType = new Dictionary<string, ParticleTypeConstants>(StringComparer.OrdinalIgnoreCase);


    void Start ()
    {
        _defaultColor = new Color(1, 0, 1, 0.2f);
        _thisColor = new Color(1, 1, 1, 1);

    }


    public void LoadData()
    {
        // Splits on '\n' only, so a table saved with CRLF endings leaves a trailing '\r' on the
        // last field of every row.
        // Empty lines, such as the one a final newline leaves, are dropped.
        string[] lines = ParticleConstantsDataFile.text.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
        // The width comes from the header row; the grid gets one spare row and one spare column,
        // and cells a row does not reach stay null.
        int lengthOfRows = lines[0].Split(',').Length;
       
        string[,] csvData = new string[lines.Length+1,lengthOfRows+1];
        for (int i = 0; i < lines.Length; i++)
        {
            string[] row = lines[i].Split(',');
            for (int j = 0; j < row.Length; j++)
            {
                csvData[i, j] = row[j];
            }
        }

        // Replaces the whole dictionary, so calling LoadData again drops the earlier entries.
        ParticleConstantDataByType = CreateDataStructureFromCsvData(ref csvData);

    }


    /// <summary>
    /// Reads column 1 as the short type, column 2 as the full type, column 3 as the display name,
    /// columns 4 and 5 as mass and charge, and columns 7 to 9 as RGB in the range 0 to 255. An
    /// empty full type or name falls back to the short type; for example, a row with short type X
    /// and empty columns 2 and 3 is stored under X with the name X.
    /// </summary>
    private Dictionary<string, ParticleTypeConstants> CreateDataStructureFromCsvData(ref string[,] csvData)
    {
        Dictionary<string,ParticleTypeConstants> particlesByType = new Dictionary<string, ParticleTypeConstants>(StringComparer.OrdinalIgnoreCase);
        // start at 1, because we need to skip the header row, and end at length -1 because last row is blank
        for ( int i = 1; i < csvData.GetLength(0) - 1; i++)
        {
            string abbreviatedType = csvData[i, 1];

            string particleType = csvData[i, 2];
            if (particleType.Length == 0) { particleType = abbreviatedType; }

            string friendlyName = csvData[i, 3];
            if (friendlyName.Length == 0) { friendlyName = abbreviatedType; }

            // some BelleII-specific fields:

            float mass = Convert.ToSingle(csvData[i, 4], CultureInfo.InvariantCulture);
            // Mass and charge are parsed with the invariant culture, so '.' is the decimal
            // separator whatever the system locale; an empty or non-numeric field throws
            // FormatException.
            float charge = Convert.ToSingle(csvData[i, 5], CultureInfo.InvariantCulture);

            var colorValueR = csvData[i, 7];
            var colorValueG = csvData[i, 8];
            var colorValueB = csvData[i, 9];

            // Resetting to black first stops a row without colour from inheriting the previous
            // row's values.
            _thisColor.r = 0;
            _thisColor.g = 0;
            _thisColor.b = 0;
            // Colour is read only when the blue field is not empty; an empty one leaves the colour
            // black. Example: 255,128,0 becomes (1, 0.502, 0).
            if (colorValueB.Length > 0)
            {
                _thisColor.r = Convert.ToSingle(colorValueR) / 255;
                _thisColor.g = Convert.ToSingle(colorValueG) / 255;
                _thisColor.b = Convert.ToSingle(colorValueB) / 255;
            }

            // Alpha is forced to 1 whatever the row holds.
            _thisColor.a = 1;

                
            // The entry is stored under the full type, so a later row with the same full type is
            // skipped.
            if (!particlesByType.ContainsKey(particleType))
            {

                ParticleTypeConstants thisParticle = new ParticleTypeConstants
                {
                    Type = particleType,
                    FriendlyName = friendlyName
                };

                // '*' becomes '_' in the resource name; for example, short type K* loads from
                // Sprites/Particles/K_.
                string resourceName = abbreviatedType.Replace('*', '_');

                // Resources.Load returns null when no asset exists at the path, so Texture or
                // Sprite can be null here; the getters then return that null, not the defaults.
                thisParticle.Texture = Resources.Load("Sprites/Particles/" + resourceName) as Texture;

                thisParticle.Sprite = Resources.Load<Sprite>("Sprites/Particles/"+resourceName);

                thisParticle.Color = _thisColor;

                thisParticle.Mass = mass;
                thisParticle.Charge = charge;

                particlesByType.Add(particleType, thisParticle);
            }
        }
        return particlesByType;
    }


    /// <summary>
    /// Shared by every getter: a miss logs the type and returns null, and each caller picks its own
    /// fallback.
    /// </summary>
    private ParticleTypeConstants RetrieveData(string particleType)
    {
        ParticleTypeConstants constantsData;
        if (ParticleConstantDataByType.TryGetValue(particleType,out constantsData))
        {
            return constantsData;
        }
        else
        {
            Debug.Log("ParticleConstantsManager, trying to retrieve data on particleType: " + particleType + " but could not, so returning Null, which may break things");
            return null;
        }
    }

    public string GetFriendlyNameByParticleType(string particleType)
    {
        ParticleTypeConstants constantsData = RetrieveData(particleType);
        if (constantsData != null) { return constantsData.FriendlyName; }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Returns 0 when the type is unknown, the same value a zero entry gives.
    /// </summary>
    public float GetLeptonNumberByParticleType(string particleType)
    {
        ParticleTypeConstants constantsData = RetrieveData(particleType);
        if (constantsData != null) { return constantsData.LeptonNumber; }
        return 0f;
    }

    public float GetChargeByParticleType(string particleType)
    {
        ParticleTypeConstants constantsData = RetrieveData(particleType);
        if (constantsData != null) { return constantsData.Charge; }
        return 0f;
    }


    /// <summary>
    /// Unknown types get the magenta default; known types get the colour stored at load, which is
    /// black if the row had no colour.
    /// </summary>
    public Color GetColorByParticleType(string particleType)
    {
        ParticleTypeConstants constantsData = RetrieveData(particleType);
        if (constantsData != null) { return constantsData.Color; }
        else
        {
            Debug.Log("returning default Color for " + particleType);
            return _defaultColor;
        }
    }

    /// <summary>
    /// Falls back to DefaultSprite only when the type is missing; a known type whose sprite did not
    /// load returns null.
    /// </summary>
    public Sprite GetSpriteByParticleType(string particleType)
    {
        ParticleTypeConstants constantsData = RetrieveData(particleType);
        if (constantsData != null) { return constantsData.Sprite; }
        else
        {
            Debug.Log("returning default sprite for " + particleType);
            return DefaultSprite;
        }
    }
    /// <summary>
    /// Same fallback rule as the sprite: DefaultTexture only for a missing type.
    /// </summary>
    public Texture GetTextureByParticleType(string particleType)
    {
        ParticleTypeConstants constantsData = RetrieveData(particleType);
        if (constantsData != null) { return constantsData.Texture; }
        else
        {
            Debug.Log("returning default texture for " + particleType);
            return DefaultTexture;
        }
    }

    /// <summary>
    /// The same material is returned for every type; the argument is not read.
    /// </summary>
    public Material GetMaterialByParticleType(string particleType)
    {
        return DefaultMaterial;
    }

    /// <summary>
    /// Returns 0 for every type.
    /// </summary>
    public float GetScaleByParticleType(string particleType)
    {
        return 0f;
    }

}
