// Stand-in for the host integrator's Funcoes library: MontaCompNfse rebuilds the city's notes
// (CompNfse in the city's layout, alone or in a ListaNfse) as standard ABRASF 2.04 CompNfse
// elements, unprefixed and with no namespace of their own.
using System.Globalization;
using System.Text;
using System.Xml;

namespace Funcoes
{
    public static class FunGenericas
    {
        // ExigibilidadeISS for each NaturezaOperacao of the city (index), as the plug-in's ConverteNfse maps it.
        private static readonly string[] EXIGIBILIDADE = { null, "1", "1", "3", "5", "6", "7" };

        public static string MontaCompNfse(string resposta, string cnpj)
        {
            XmlDocument origem = new XmlDocument();
            origem.LoadXml(resposta);
            XmlDocument destino = new XmlDocument();
            StringBuilder notas = new StringBuilder();
            foreach (XmlElement comp in origem.GetElementsByTagName("CompNfse"))
                notas.Append(MontaUma(destino, comp, cnpj).OuterXml);
            return notas.ToString();
        }

        private static XmlElement MontaUma(XmlDocument destino, XmlElement comp, string cnpj)
        {
            XmlElement inf = comp["Nfse"]["InfNfse"];
            XmlElement servico = inf["Servico"];
            XmlElement valores = servico["Valores"];

            XmlElement compNfse = destino.CreateElement("CompNfse");
            XmlElement infNfse = Novo(Novo(compNfse, "Nfse"), "InfNfse");
            if (inf.HasAttribute("Id"))
                infNfse.SetAttribute("Id", inf.GetAttribute("Id"));
            Copia(infNfse, inf, "Numero", "CodigoVerificacao", "DataEmissao");
            Novo(Novo(infNfse, "ValoresNfse"), "ValorLiquidoNfse", (valores["ValorLiquidoNfse"] ?? valores["ValorServicos"]).InnerText);
            Copia(infNfse, inf, "OrgaoGerador");

            XmlElement declaracao = Novo(Novo(infNfse, "DeclaracaoPrestacaoServico"), "InfDeclaracaoPrestacaoServico");
            XmlElement rps = Novo(declaracao, "Rps");
            Copia(rps, inf, "IdentificacaoRps");
            Novo(rps, "DataEmissao", inf["DataEmissaoRps"].InnerText);
            Novo(rps, "Status", "1");
            Copia(declaracao, inf, "Competencia");

            XmlElement servicoDest = Novo(declaracao, "Servico");
            XmlElement valoresDest = Novo(servicoDest, "Valores");
            Copia(valoresDest, valores, "ValorServicos", "ValorDeducoes", "ValorPis", "ValorCofins", "ValorInss", "ValorIr", "ValorCsll", "OutrasRetencoes", "ValorIss", "Aliquota", "DescontoIncondicionado", "DescontoCondicionado");
            // The city holds the rate as a fraction, the standard as a percentage.
            if (valoresDest["Aliquota"] != null)
                valoresDest["Aliquota"].InnerText = (decimal.Parse(valoresDest["Aliquota"].InnerText, CultureInfo.InvariantCulture) * 100M).ToString(CultureInfo.InvariantCulture);
            Copia(servicoDest, valores, "IssRetido");
            Copia(servicoDest, servico, "ItemListaServico", "CodigoCnae", "CodigoTributacaoMunicipio", "Discriminacao", "CodigoMunicipio");
            int natureza;
            if (inf["NaturezaOperacao"] != null && int.TryParse(inf["NaturezaOperacao"].InnerText, out natureza) && natureza > 0 && natureza < EXIGIBILIDADE.Length)
                Novo(servicoDest, "ExigibilidadeISS", EXIGIBILIDADE[natureza]);

            XmlElement prestador = Novo(declaracao, "Prestador");
            Novo(Novo(prestador, "CpfCnpj"), "Cnpj", cnpj);
            XmlElement identificacaoPrestador = inf["PrestadorServico"] == null ? null : inf["PrestadorServico"]["IdentificacaoPrestador"];
            if (identificacaoPrestador != null)
                Copia(prestador, identificacaoPrestador, "InscricaoMunicipal");

            if (inf["TomadorServico"] != null)
            {
                XmlElement tomador = Novo(declaracao, "Tomador");
                foreach (XmlNode filho in inf["TomadorServico"].ChildNodes)
                    tomador.AppendChild(destino.ImportNode(filho, true));
            }
            Copia(declaracao, inf, "OptanteSimplesNacional");
            if (inf["IncentivadorCultural"] != null)
                Novo(declaracao, "IncentivoFiscal", inf["IncentivadorCultural"].InnerText);

            Copia(compNfse, comp, "NfseCancelamento");
            return compNfse;
        }

        private static XmlElement Novo(XmlElement pai, string nome, string texto = null)
        {
            XmlElement elemento = pai.OwnerDocument.CreateElement(nome);
            if (texto != null)
                elemento.InnerText = texto;
            pai.AppendChild(elemento);
            return elemento;
        }

        private static void Copia(XmlElement pai, XmlElement origem, params string[] nomes)
        {
            foreach (string nome in nomes)
                if (origem[nome] != null)
                    pai.AppendChild(pai.OwnerDocument.ImportNode(origem[nome], true));
        }
    }
}
