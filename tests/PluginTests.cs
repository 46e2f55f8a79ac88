using nfsetipos;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using Xunit;

namespace tests
{
    // The city's stand-in, started in-process on a free loopback port, with one batch of two RPS
    // (1 and 2) sent through the proxy as the README's steps send it.
    public class Servidor : IDisposable
    {
        /// <summary>
        /// PortaLivre runs during field initialization, before the constructor, so the URL is fixed
        /// before the server is created from it.
        /// </summary>
        public readonly string Url = "http://127.0.0.1:" + PortaLivre() + "/";
        public readonly string Protocolo;
        private readonly servidor_dbseller.ServidorNfse servidor;

        public Servidor()
        {
            servidor = new servidor_dbseller.ServidorNfse(Url);
            // The server must be started before EnviaLote, which posts the batch to this URL; the
            // returned protocol is what the lot query tests look up.
            servidor.Inicia();
            Protocolo = PluginTests.EnviaLote(Url, PluginTests.CNPJ, PluginTests.Rps("1"), PluginTests.Rps("2"));
        }

        public void Dispose()
        {
            // xUnit calls Dispose once after the last test of the class, stopping the shared
            // server.
            servidor.Para();
        }

        public static int PortaLivre()
        {
            // Port 0 lets the operating system pick an unused port; reading LocalEndpoint after
            // Start gives the number it chose, and Stop releases it so the server can bind it.
            TcpListener ouvinte = new TcpListener(IPAddress.Loopback, 0);
            ouvinte.Start();
            int porta = ((IPEndPoint)ouvinte.LocalEndpoint).Port;
            ouvinte.Stop();
            return porta;
        }
    }

    /// <summary>
    /// IClassFixture makes xUnit build one Servidor for the whole class and pass it to each test
    /// instance, so every test sees the same server state and the fixture's seeded batch.
    /// </summary>
    public class PluginTests : IClassFixture<Servidor>
    {
        public const string CNPJ = "11222333000181";
        private const string NOTA = "n:Nfse/n:InfNfse/";
        /// <summary>
        /// Paths relative to a CompNfse node; DECLARACAO extends NOTA down to the declaration's
        /// info element, so appending a suffix reaches RPS, provider and service fields.
        /// </summary>
        private const string DECLARACAO = NOTA + "n:DeclaracaoPrestacaoServico/n:InfDeclaracaoPrestacaoServico/";
        private readonly Servidor servidor;
        private readonly plugins.plugin_dbseller_sdolivramento_v204 plugin = new plugins.plugin_dbseller_sdolivramento_v204();
        /// <summary>
        /// solucao is the same object as plugin, seen through the solution interface; the Beltaro
        /// operations are called through it, while the Converte tests need the concrete type.
        /// </summary>
        private readonly nfsecomum.IPluginSolucao solucao;

        public PluginTests(Servidor servidor)
        {
            this.servidor = servidor;
            solucao = plugin;
        }

        [Fact]
        public void ConsultarLoteRps_DevolveAsNotasDoLoteComoCompNfse()
        {
            string resposta = null;
            // Looks up the fixture's batch by the protocol the server returned when it was seeded.
            solucao.BeltaroConsultarLoteRps(ConsultaLote(servidor.Protocolo), servidor.Url, null, ref resposta);

            XmlDocument documento = Xml(resposta);
            // Situacao 4 is what the server reports for the seeded batch; the notes must come back
            // in RPS order 1 then 2, each carrying the batch's provider CNPJ.
            Assert.Equal("4", Valor(documento, "/n:ConsultarLoteRpsResposta/n:Situacao"));
            XmlNodeList notas = documento.SelectNodes("/n:ConsultarLoteRpsResposta/n:ListaNfse/n:CompNfse", Ns(documento));
            Assert.Equal(new[] { "1", "2" }, notas.Cast<XmlNode>().Select(n => Valor(n, DECLARACAO + "n:Rps/n:IdentificacaoRps/n:Numero")));
            Assert.All(notas.Cast<XmlNode>(), n => Assert.Equal(CNPJ, Valor(n, DECLARACAO + "n:Prestador/n:CpfCnpj/n:Cnpj")));
        }

        [Fact]
        public void ConsultarNfseRps_DevolveANotaDoRps()
        {
            string resposta = null;
            solucao.BeltaroConsultarNfseRps(ConsultaRps("2"), servidor.Url, null, ref resposta);

            XmlDocument documento = Xml(resposta);
            XmlNode nota = documento.SelectSingleNode("/n:ConsultarNfseRpsResposta/n:CompNfse", Ns(documento));
            Assert.Equal("2", Valor(nota, DECLARACAO + "n:Rps/n:IdentificacaoRps/n:Numero"));
            Assert.NotEmpty(Valor(nota, NOTA + "n:CodigoVerificacao"));
            // The ampersand checks that the text survives escaping on the way to the server and
            // back; InnerText returns it unescaped.
            Assert.Equal("Consultoria & Projetos", Valor(nota, DECLARACAO + "n:Servico/n:Discriminacao"));
        }

        [Fact]
        public void OperacoesNaoOferecidas_NomeiamAOperacaoNaoImplementada()
        {
            string envio = null, consulta = null;
            // Empty request objects suffice because neither operation is offered; each answer must
            // be a ListaMensagemRetorno whose message names the matching ABRASF operation.
            solucao.BeltaroEnviarLoteRpsSincrono(new BeltaroEnviarLoteRpsEnvio(), servidor.Url, null, 1, 0, ref envio);
            solucao.BeltaroConsultarNfse(new BeltaroConsultarNfseEnvio(), servidor.Url, null, ref consulta);

            Assert.Contains("RecepcionarLoteRpsSincrono", Valor(Xml(envio), "/n:ListaMensagemRetorno/n:MensagemRetorno/n:Mensagem"));
            Assert.Contains("ConsultarNfse", Valor(Xml(consulta), "/n:ListaMensagemRetorno/n:MensagemRetorno/n:Mensagem"));
        }

        [Fact]
        public void ConverteEnviarLoteRpsEnvio_DerivaValoresENaturezaOperacao()
        {
            // Seven RPS with ExigibilidadeISS 1 to 7, so the last assertion covers each value.
            // Only the first is ISS-withheld (IssRetido 1, against the default 2) and has a
            // customer CEP. The second has an address with no CEP.
            tcDeclaracaoPrestacaoServico[] lista = Enumerable.Range(1, 7).Select(i => Rps(i.ToString(), (sbyte)i)).ToArray();
            lista[0].InfDeclaracaoPrestacaoServico.Servico.IssRetido = 1;
            lista[0].InfDeclaracaoPrestacaoServico.Tomador = new tcDadosTomador { Endereco = new tcEndereco { Cep = "97570000" } };
            lista[1].InfDeclaracaoPrestacaoServico.Tomador = new tcDadosTomador { Endereco = new tcEndereco() };

            nfse_dbseller.tcRps[] rps = plugin.ConverteEnviarLoteRpsEnvio(new BeltaroEnviarLoteRpsEnvio { EnviarLoteRpsEnvio = Lote(CNPJ, lista) }).LoteRps.ListaRps;

            nfse_dbseller.tcValores retido = rps[0].InfRps.Servico.Valores, naoRetido = rps[1].InfRps.Servico.Valores;
            // Base: 1000 of services minus 100 of deductions minus 20 of unconditional discount
            // gives 880. The rate of 5 comes back as the fraction 0.05.
            Assert.Equal(880.00M, retido.BaseCalculo);
            Assert.Equal(0.05M, retido.Aliquota);
            Assert.True(retido.ValorIssRetidoSpecified);
            Assert.Equal(50.00M, retido.ValorIssRetido);
            // Net value with withholding: 1000 − 6.50 PIS − 30 COFINS − 50 ISS − 20 − 10 discounts
            // = 883.50; the deductions do not reduce it.
            Assert.Equal(883.50M, retido.ValorLiquidoNfse);
            Assert.False(naoRetido.ValorIssRetidoSpecified);
            // Without withholding, the ISS is not subtracted and ValorIssRetido stays unspecified,
            // so 1000 − 6.50 − 30 − 20 − 10 = 933.50.
            Assert.Equal(933.50M, naoRetido.ValorLiquidoNfse);
            // The CEP string becomes a number, and a missing CEP becomes 0.
            Assert.Equal(97570000, rps[0].InfRps.Tomador.Endereco.Cep);
            Assert.Equal(0, rps[1].InfRps.Tomador.Endereco.Cep);
            // Expected NaturezaOperacao for the RPS with exigibilidade 1 to 7, in order: 1→1, 2→3,
            // 3→3, 4→1, 5→4, 6→5, 7→6.
            Assert.Equal(new sbyte[] { 1, 3, 3, 1, 4, 5, 6 }, rps.Select(r => r.InfRps.NaturezaOperacao));
        }

        [Fact]
        public void ConverteConsultarNfseRpsResposta_SubtraiRetencoesEConverteErros()
        {
            // City reply template; {0} receives the optional retention elements inside Valores, so
            // one note can be converted both with and without them.
            const string NOTA_CIDADE = "<ConsultarNfseRpsResposta xmlns=\"http:/www.abrasf.org.br/nfse.xsd\"><CompNfse><Nfse><InfNfse Id=\"n7\"><Numero>7</Numero><NaturezaOperacao>3</NaturezaOperacao>" +
                "<Servico><Valores><ValorServicos>1000.00</ValorServicos>{0}</Valores></Servico></InfNfse></Nfse></CompNfse></ConsultarNfseRpsResposta>";
            // converte deserializes the filled template into the city type, converts it and casts
            // Item to a note, which holds when the reply carries CompNfse.
            Func<string, tcInfNfse> converte = valores => ((tcCompNfse)plugin.ConverteConsultarNfseRpsResposta(Le<nfse_dbseller.ConsultarNfseRpsResposta>(string.Format(NOTA_CIDADE, valores))).Item).Nfse.InfNfse;

            tcInfNfse comRetencoes = converte("<ValorPis>6.50</ValorPis><ValorCofins>30.00</ValorCofins>");
            // The net value is the services minus the retentions present: 1000 − 6.50 − 30 =
            // 963.50. With no retentions it stays 1000.
            Assert.Equal(963.50M, comRetencoes.ValoresNfse.ValorLiquidoNfse);
            Assert.Equal("7", comRetencoes.Numero);
            // The numeric note number comes back as text, and NaturezaOperacao 3 comes back as
            // ExigibilidadeISS 3.
            Assert.Equal(3, comRetencoes.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico.Servico.ExigibilidadeISS);
            Assert.Equal(1000.00M, converte("").ValoresNfse.ValorLiquidoNfse);

            // A reply carrying ListaMensagemRetorno instead of CompNfse converts to a
            // ListaMensagemRetorno Item, with code, message and correction copied.
            ListaMensagemRetorno erros = (ListaMensagemRetorno)plugin.ConverteConsultarNfseRpsResposta(Le<nfse_dbseller.ConsultarNfseRpsResposta>(
                "<ConsultarNfseRpsResposta xmlns=\"http:/www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno><MensagemRetorno><Codigo>E92</Codigo><Mensagem>Sem nota</Mensagem><Correcao>Confira o RPS</Correcao></MensagemRetorno></ListaMensagemRetorno></ConsultarNfseRpsResposta>")).Item;
            Assert.Equal(new[] { "E92", "Sem nota", "Confira o RPS" }, new[] { erros.MensagemRetorno[0].Codigo, erros.MensagemRetorno[0].Mensagem, erros.MensagemRetorno[0].Correcao });
        }

        [Fact]
        public void ConverteCancelarNfseEnvio_LevaOsCampos()
        {
            // On this side CpfCnpj is a choice element, while the converted request has a plain
            // Cnpj field, so the test also checks that flattening.
            CancelarNfseEnvio pedido = new CancelarNfseEnvio { Pedido = new tcPedidoCancelamento { InfPedidoCancelamento = new tcInfPedidoCancelamento {
                Id = "c1", CodigoCancelamento = 2, IdentificacaoNfse = new tcIdentificacaoNfse { Numero = "15", CpfCnpj = CpfCnpj(CNPJ), InscricaoMunicipal = "12345", CodigoMunicipio = 4317103 } } } };

            nfse_dbseller.tcInfPedidoCancelamento inf = plugin.ConverteCancelarNfseEnvio(new BeltaroCancelarNfseEnvio { CancelarNfseEnvio = pedido }).Pedido.InfPedidoCancelamento;

            // Assert.Equal on object arrays compares each element with Equals, so the types matter
            // too: the cancellation code must become the string "2" and the city code must stay an
            // int.
            Assert.Equal(new object[] { "c1", "2", "15", CNPJ, "12345", 4317103 },
                new object[] { inf.Id, inf.CodigoCancelamento, inf.IdentificacaoNfse.Numero, inf.IdentificacaoNfse.Cnpj, inf.IdentificacaoNfse.InscricaoMunicipal, inf.IdentificacaoNfse.CodigoMunicipio });
        }

        [Fact]
        public void DBSellerService_OperacoesContraOServidor()
        {
            // A second CNPJ keeps this test's batch and its cancellation apart from the fixture's
            // notes, which the other tests read.
            const string OUTRO = "99888777000166";
            string prestador = "<Prestador><Cnpj>" + OUTRO + "</Cnpj></Prestador>";
            proxy.DBSellerService servico = new proxy.DBSellerService { Url = servidor.Url };
            string protocolo = EnviaLote(servidor.Url, OUTRO, Rps("10", cnpj: OUTRO));
            // The same provider and protocol fragment feeds both lot queries; requests are bare
            // XML strings, and answers are read in the ii namespace.
            string consultaLote = prestador + "<Protocolo>" + protocolo + "</Protocolo>";

            Assert.Equal("4", Valor(Xml(servico.ConsultarSituacaoLoteRps("<ConsultarSituacaoLoteRpsEnvio>" + consultaLote + "</ConsultarSituacaoLoteRpsEnvio>")), "//ii:Situacao"));
            Assert.Equal("10", Valor(Xml(servico.ConsultarLoteRps("<ConsultarLoteRpsEnvio>" + consultaLote + "</ConsultarLoteRpsEnvio>")), "//ii:ListaNfse/ii:CompNfse/ii:Nfse/ii:InfNfse/ii:IdentificacaoRps/ii:Numero"));
            // The only note issued for OUTRO is expected to be number 1, which the cancellation
            // below then targets.
            Assert.Equal("1", Valor(Xml(servico.ConsultarNfsePorRps("<ConsultarNfseRpsEnvio><IdentificacaoRps><Numero>10</Numero><Serie>A</Serie><Tipo>1</Tipo></IdentificacaoRps>" + prestador + "</ConsultarNfseRpsEnvio>")), "//ii:CompNfse/ii:Nfse/ii:InfNfse/ii:Numero"));
            // The cancellation must come before the ConsultarNfse call, because that call must
            // return the note with the same confirmation timestamp.
            string cancelamento = Valor(Xml(servico.CancelarNfse("<CancelarNfseEnvio><Pedido><InfPedidoCancelamento><IdentificacaoNfse><Numero>1</Numero><Cnpj>" + OUTRO + "</Cnpj></IdentificacaoNfse><CodigoCancelamento>1</CodigoCancelamento></InfPedidoCancelamento></Pedido></CancelarNfseEnvio>")), "/ii:CancelarNfseResposta/ii:Cancelamento/ii:Confirmacao/ii:DataHora");
            Assert.NotNull(cancelamento);
            Assert.Equal(cancelamento, Valor(Xml(servico.ConsultarNfse("<ConsultarNfseEnvio>" + prestador + "<NumeroNfse>1</NumeroNfse></ConsultarNfseEnvio>")), "//ii:ListaNfse/ii:CompNfse/ii:NfseCancelamento/ii:Confirmacao/ii:DataHora"));
        }

        [Fact]
        public void ProtocoloOuRpsDesconhecido_DevolveListaMensagemRetornoPadrao()
        {
            string lote = null, rps = null;
            // The ampersand in the unknown protocol checks that it is escaped in the request and
            // that the error message echoes it back intact.
            solucao.BeltaroConsultarLoteRps(ConsultaLote("999 & 1"), servidor.Url, null, ref lote);
            solucao.BeltaroConsultarNfseRps(ConsultaRps("999"), servidor.Url, null, ref rps);

            foreach (string resposta in new[] { lote, rps })
            {
                XmlDocument documento = Xml(resposta);
                XmlNode mensagem = documento.SelectSingleNode("/*/n:ListaMensagemRetorno/n:MensagemRetorno", Ns(documento));
                Assert.Matches("^E[0-9]+$", Valor(mensagem, "n:Codigo"));
                // Codes must have the E-plus-digits form but must not be E99, which the next test
                // shows is the code for an unreadable reply.
                Assert.NotEqual("E99", Valor(mensagem, "n:Codigo"));
                Assert.NotEmpty(Valor(mensagem, "n:Mensagem"));
            }
            Assert.Contains("999 & 1", Valor(Xml(lote), "//n:Mensagem"));
        }

        [Fact]
        public void RespostaQueNaoEXml_DevolveE99()
        {
            // A separate listener on another free port stands in for a server that answers every
            // request with plain text instead of XML.
            string url = "http://127.0.0.1:" + Servidor.PortaLivre() + "/";
            HttpListener ouvinte = new HttpListener();
            ouvinte.Prefixes.Add(url);
            ouvinte.Start();
            new Thread(() =>
            {
                try
                {
                    // The loop serves requests until ouvinte.Close in the finally block makes
                    // GetContext throw. The catch then ends the thread quietly, and IsBackground
                    // keeps the thread from holding the test process open.
                    while (true)
                    {
                        HttpListenerResponse resposta = ouvinte.GetContext().Response;
                        byte[] texto = Encoding.UTF8.GetBytes("Serviço indisponível");
                        resposta.OutputStream.Write(texto, 0, texto.Length);
                        resposta.Close();
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
            try
            {
                string lote = null, rps = null;
                solucao.BeltaroConsultarLoteRps(ConsultaLote("1"), url, null, ref lote);
                solucao.BeltaroConsultarNfseRps(ConsultaRps("1"), url, null, ref rps);

                // Both operations must still return well-formed XML under their own response root,
                // with code E99.
                Assert.Equal("E99", Valor(Xml(lote), "/n:ConsultarLoteRpsResposta/n:ListaMensagemRetorno/n:MensagemRetorno/n:Codigo"));
                Assert.Equal("E99", Valor(Xml(rps), "/n:ConsultarNfseRpsResposta/n:ListaMensagemRetorno/n:MensagemRetorno/n:Codigo"));
            }
            finally
            {
                ouvinte.Close();
            }
        }

        /// <summary>
        /// The values here drive the figures asserted in the conversion tests. Only the number, the
        /// exigibility and the provider CNPJ vary between calls.
        /// </summary>
        public static tcDeclaracaoPrestacaoServico Rps(string numero, sbyte exigibilidade = 1, string cnpj = CNPJ)
        {
            return new tcDeclaracaoPrestacaoServico { InfDeclaracaoPrestacaoServico = new tcInfDeclaracaoPrestacaoServico {
                Rps = new tcInfRps { IdentificacaoRps = new tcIdentificacaoRps { Numero = numero, Serie = "A", Tipo = 1 }, DataEmissao = new DateTime(2026, 12, 1), Status = 1 },
                Competencia = new DateTime(2026, 12, 1),
                Servico = new tcDadosServico {
                    Valores = new tcValoresDeclaracaoServico { ValorServicos = 1000M, ValorDeducoes = 100M, ValorDeducoesSpecified = true, ValorPis = 6.50M, ValorPisSpecified = true, ValorCofins = 30M, ValorCofinsSpecified = true,
                        ValorIss = 50M, ValorIssSpecified = true, Aliquota = 5M, AliquotaSpecified = true, DescontoIncondicionado = 20M, DescontoIncondicionadoSpecified = true, DescontoCondicionado = 10M, DescontoCondicionadoSpecified = true },
                    IssRetido = 2, ItemListaServico = "17.01", Discriminacao = "Consultoria & Projetos", CodigoMunicipio = 4317103, ExigibilidadeISS = exigibilidade },
                Prestador = new tcIdentificacaoPrestador { CpfCnpj = CpfCnpj(cnpj), InscricaoMunicipal = "12345" } } };
        }

        // Converts a standard batch with the plug-in and sends it through the proxy; returns the protocol.
        public static string EnviaLote(string url, string cnpj, params tcDeclaracaoPrestacaoServico[] lista)
        {
            // A fresh plug-in instance is used because this static method also runs from the
            // fixture's constructor, before any test instance exists.
            nfse_dbseller.EnviarLoteRpsEnvio lote = new plugins.plugin_dbseller_sdolivramento_v204().ConverteEnviarLoteRpsEnvio(new BeltaroEnviarLoteRpsEnvio { EnviarLoteRpsEnvio = Lote(cnpj, lista) });
            MemoryStream stream = new MemoryStream();
            // The converted request is serialized to a memory stream, and its bytes are decoded as
            // UTF-8 to get the string the proxy method takes.
            new XmlSerializer(typeof(nfse_dbseller.EnviarLoteRpsEnvio)).Serialize(stream, lote);
            string resposta = new proxy.DBSellerService { Url = url }.RecepcionarLoteRps(Encoding.UTF8.GetString(stream.ToArray()));
            // Returns null when the reply has no Protocolo element.
            return Valor(Xml(resposta), "/ii:EnviarLoteRpsResposta/ii:Protocolo");
        }

        private static EnviarLoteRpsEnvio Lote(string cnpj, tcDeclaracaoPrestacaoServico[] lista)
        {
            // QuantidadeRps comes from the array length, so the count always matches the list; Id
            // and NumeroLote are the same for every batch.
            return new EnviarLoteRpsEnvio { LoteRps = new tcLoteRps { Id = "lote", NumeroLote = "1", CpfCnpj = CpfCnpj(cnpj), InscricaoMunicipal = "12345", QuantidadeRps = lista.Length, ListaRps = lista } };
        }

        private static tcCpfCnpj CpfCnpj(string cnpj)
        {
            // ItemElementName tells XmlSerializer which choice element to write for Item, here
            // Cnpj.
            return new tcCpfCnpj { Item = cnpj, ItemElementName = ItemChoiceType.Cnpj };
        }

        private static BeltaroConsultarLoteRpsEnvio ConsultaLote(string protocolo)
        {
            return new BeltaroConsultarLoteRpsEnvio { ConsultarLoteRpsEnvio = new ConsultarLoteRpsEnvio { Prestador = new tcIdentificacaoPrestador { CpfCnpj = CpfCnpj(CNPJ), InscricaoMunicipal = "12345" }, Protocolo = protocolo } };
        }

        private static BeltaroConsultarNfseRpsEnvio ConsultaRps(string numero)
        {
            return new BeltaroConsultarNfseRpsEnvio { ConsultarNfseRpsEnvio = new ConsultarNfseRpsEnvio {
                IdentificacaoRps = new tcIdentificacaoRps { Numero = numero, Serie = "A", Tipo = 1 }, Prestador = new tcIdentificacaoPrestador { CpfCnpj = CpfCnpj(CNPJ), InscricaoMunicipal = "12345" } } };
        }

        private static T Le<T>(string xml)
        {
            // XmlSerializer throws InvalidOperationException when the XML does not match T, which
            // fails the test.
            return (T)new XmlSerializer(typeof(T)).Deserialize(new StringReader(xml));
        }

        private static XmlDocument Xml(string texto)
        {
            XmlDocument documento = new XmlDocument();
            // LoadXml throws XmlException on text that is not XML, so a non-XML answer fails at
            // parse time rather than at an assertion.
            documento.LoadXml(texto);
            return documento;
        }

        private static XmlNamespaceManager Ns(XmlNode no)
        {
            // An XmlDocument's OwnerDocument is null, so when no is the document it supplies the
            // name table itself.
            XmlNamespaceManager ns = new XmlNamespaceManager((no as XmlDocument ?? no.OwnerDocument).NameTable);
            // XPath 1.0 has no default namespace, so every path names its elements with these
            // prefixes: n for the ABRASF schema and ii for the proxy's responses.
            ns.AddNamespace("n", "http://www.abrasf.org.br/nfse.xsd");
            ns.AddNamespace("ii", "urn:DBSeller");
            return ns;
        }

        private static string Valor(XmlNode no, string caminho)
        {
            XmlNode achado = no.SelectSingleNode(caminho, Ns(no));
            // Returns null when nothing matches, so a missing element shows up as null in an
            // equality assertion instead of throwing here.
            return achado == null ? null : achado.InnerText;
        }
    }
}
