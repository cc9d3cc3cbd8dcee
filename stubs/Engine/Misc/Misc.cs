// Stand-ins for libraries only imported (Master Audio, JsonFx) and the Standard Assets Vignetting image effect.
using UnityEngine;

namespace DarkTonic.MasterAudio { static class Namespace { } }

namespace JsonFx.Json { static class Namespace { } }

public class Vignetting : MonoBehaviour { }
