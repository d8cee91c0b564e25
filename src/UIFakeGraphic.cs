/*
 * A Graphic whose mesh builders all clear the mesh, so it draws nothing but still takes part in UI
 * raycasts.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Brinonor.OilHunt2 {
  public class UIFakeGraphic : Graphic
  {
    #pragma warning disable
    [System.Obsolete]
    protected override void OnFillVBO(List<UIVertex> vbo)
    {
      vbo.Clear();
    }
    [System.Obsolete]
    protected override void OnPopulateMesh(Mesh m)
    {
      m.Clear();
    }

    protected override void OnPopulateMesh(VertexHelper vh)
    {
      vh.Clear();
    }
    #pragma warning restore
  }
}
