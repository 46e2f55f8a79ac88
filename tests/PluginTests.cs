using System.Net;
using System.Net.Sockets;
using Xunit;

namespace tests
{
    public class PluginTests
    {
        [Fact]
        public void EnviarLoteRpsSincrono_NomeiaOperacaoNaoImplementada()
        {
            nfsecomum.IPluginSolucao plugin = new plugins.plugin_dbseller_sdolivramento_v204();
            string resposta = null;
            plugin.BeltaroEnviarLoteRpsSincrono(new nfsetipos.BeltaroEnviarLoteRpsEnvio(), "http://127.0.0.1:1/", null, 1, 0, ref resposta);
            Assert.Contains("RecepcionarLoteRpsSincrono", resposta);
        }
    }
}
