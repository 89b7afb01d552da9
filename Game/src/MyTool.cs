using UnityEngine;

public static class MyTool {

    /// <summary>
    /// An index drawn with the given weights; -1 when no weight is above 0.
    /// </summary>
    public static int MyRandom(float[] weights) {
        float sum = 0;
        foreach (var w in weights) {
            if (w > 0) sum += w;
        }
        float r = Random.Range(0f, sum);
        int k = -1;
        for (int i = 0; i < weights.Length; i++) {
            if (weights[i] <= 0) continue;
            k = i;
            if (r < weights[i]) return i;
            r -= weights[i];
        }
        return k;
    }
}
