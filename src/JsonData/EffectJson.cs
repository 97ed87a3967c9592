using Brivizo.Serialization;

namespace Brivizo.JsonData
{
    /// <summary>
    /// An Effect asset: a list of named programs, each from a vertex and a fragment shader file
    /// (a missing one means the built-in batch shader) with the defines to compile them with.
    /// </summary>
    public class EffectJson
    {
        public EffectProgramJson[] Programs;
    }

    /// <summary>
    /// One program of an Effect asset.
    /// </summary>
    public class EffectProgramJson
    {
        public string Name;
        public string VertexShader;
        public string FragmentShader;
        public ReflectableList<string> VertexDefines;
        public ReflectableList<string> FragmentDefines;
    }
}
