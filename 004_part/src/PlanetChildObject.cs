/*
 * Base class whose virtual per-step hook does nothing unless overridden.
 */
using UnityEngine;

public class PlanetChildObject : MonoBehaviour 
{
    public virtual void InternalUpdate(float deltaTime)
    {

    }
}
