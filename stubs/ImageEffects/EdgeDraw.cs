// Stand-in for the EdgeDraw image effect (UnityStandardAssets.ImageEffects), a camera component that draws edges
// with a shader: nothing is drawn; it keeps the shader it was given.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public class EdgeDraw : MonoBehaviour
    {
        public Shader shader;
        public void ChangeShader(Shader newShader) { shader = newShader; }
    }
}
