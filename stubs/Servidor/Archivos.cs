// Stands in for the court's web service: a replacement written for running and testing the app on
// this machine. This file makes the files the replacement hands out: small PDF documents written
// by hand (no font files needed, so it works on a machine with only the .NET SDK) and plain
// one-colour PNG pictures for the image addresses found in the data file.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace Servidor;

internal static class Archivos
{
    /// <summary>
    /// A Letter-size PDF with a bold title and the given lines (wrapped at about 90 characters,
    /// new pages as needed), set in the standard Helvetica font with WinAnsi encoding, so
    /// Spanish accents show. Every byte written is ASCII, so string offsets are byte offsets.
    /// </summary>
    public static byte[] Pdf(string titulo, IEnumerable<string> lineas)
    {
        var renglones = new List<string>();
        foreach (string linea in lineas) renglones.AddRange(Partir(linea ?? "", 90));

        var paginas = new List<string>();
        var sb = new StringBuilder(Texto("F2", 15, 792 - 60, titulo));
        int y = 792 - 90;
        foreach (string r in renglones)
        {
            if (y < 60) { paginas.Add(sb.ToString()); sb.Clear(); y = 792 - 60; }
            sb.Append(Texto("F1", 11, y, r));
            y -= 15;
        }
        paginas.Add(sb.ToString());

        var objetos = new List<string>
        {
            "<< /Type /Catalog /Pages 2 0 R >>",
            "<< /Type /Pages /Kids [" + string.Join(" ", paginas.Select((_, i) => (5 + 2 * i) + " 0 R")) + "] /Count " + paginas.Count + " >>",
            "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>",
            "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica-Bold /Encoding /WinAnsiEncoding >>"
        };
        for (int i = 0; i < paginas.Count; i++)
        {
            objetos.Add("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 792] /Resources << /Font << /F1 3 0 R /F2 4 0 R >> >> /Contents " + (6 + 2 * i) + " 0 R >>");
            objetos.Add("<< /Length " + paginas[i].Length + " >>\nstream\n" + paginas[i] + "\nendstream");
        }

        var pdf = new StringBuilder("%PDF-1.4\n");
        var posiciones = new List<int>();
        for (int i = 0; i < objetos.Count; i++)
        {
            posiciones.Add(pdf.Length);
            pdf.Append(i + 1).Append(" 0 obj\n").Append(objetos[i]).Append("\nendobj\n");
        }
        int xref = pdf.Length;
        pdf.Append("xref\n0 ").Append(objetos.Count + 1).Append("\n0000000000 65535 f \n");
        foreach (int p in posiciones) pdf.Append(p.ToString("D10")).Append(" 00000 n \n");
        pdf.Append("trailer\n<< /Size ").Append(objetos.Count + 1).Append(" /Root 1 0 R >>\nstartxref\n")
           .Append(xref).Append("\n%%EOF\n");
        return Encoding.ASCII.GetBytes(pdf.ToString());
    }

    static string Texto(string fuente, int tamanio, int y, string texto)
    {
        var sb = new StringBuilder();
        foreach (char c in texto)
        {
            if (c == '\\' || c == '(' || c == ')') sb.Append('\\').Append(c);
            else if (c >= 32 && c < 127) sb.Append(c);
            else
            {
                // Latin-1 letters keep their code in WinAnsi; a few common others are mapped.
                int codigo = c >= 160 && c <= 255 ? c : "–—“”‘’•€".IndexOf(c) switch
                {
                    0 => 150, 1 => 151, 2 => 147, 3 => 148, 4 => 145, 5 => 146, 6 => 149, 7 => 128, _ => '?'
                };
                sb.Append(codigo == '?' ? "?" : "\\" + Convert.ToString(codigo, 8));
            }
        }
        return "BT /" + fuente + " " + tamanio + " Tf 50 " + y + " Td (" + sb + ") Tj ET\n";
    }

    static IEnumerable<string> Partir(string texto, int ancho)
    {
        foreach (string parrafo in texto.Replace("\r", "").Split('\n'))
        {
            string linea = "";
            foreach (string palabra in parrafo.Split(' '))
            {
                if (linea.Length > 0 && linea.Length + 1 + palabra.Length > ancho) { yield return linea; linea = palabra; }
                else linea = linea.Length == 0 ? palabra : linea + " " + palabra;
            }
            yield return linea;
        }
    }

    /// <summary>A 160x100 PNG of one colour chosen from the name, so each picture differs.</summary>
    public static byte[] Png(string nombre)
    {
        const int ancho = 160, alto = 100;
        uint h = 2166136261;
        foreach (char c in nombre) h = (h ^ c) * 16777619;
        byte r = (byte)(80 + h % 150), g = (byte)(80 + (h >> 8) % 150), b = (byte)(80 + (h >> 16) % 150);
        var crudo = new byte[alto * (1 + ancho * 3)];
        for (int fila = 0; fila < alto; fila++)
            for (int x = 0; x < ancho; x++)
            {
                int i = fila * (1 + ancho * 3) + 1 + x * 3;
                crudo[i] = r; crudo[i + 1] = g; crudo[i + 2] = b;
            }
        var comprimido = new MemoryStream();
        using (var z = new ZLibStream(comprimido, CompressionLevel.Optimal, true)) z.Write(crudo, 0, crudo.Length);

        var png = new MemoryStream();
        png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
        var cabecera = new byte[13];
        Entero(cabecera, 0, ancho); Entero(cabecera, 4, alto);
        cabecera[8] = 8; cabecera[9] = 2; // 8 bits per channel, RGB
        Trozo(png, "IHDR", cabecera);
        Trozo(png, "IDAT", comprimido.ToArray());
        Trozo(png, "IEND", new byte[0]);
        return png.ToArray();
    }

    static void Entero(byte[] b, int i, uint v)
    {
        b[i] = (byte)(v >> 24); b[i + 1] = (byte)(v >> 16); b[i + 2] = (byte)(v >> 8); b[i + 3] = (byte)v;
    }

    static void Trozo(Stream s, string tipo, byte[] datos)
    {
        var b = new byte[12 + datos.Length];
        Entero(b, 0, (uint)datos.Length);
        Encoding.ASCII.GetBytes(tipo, 0, 4, b, 4);
        Array.Copy(datos, 0, b, 8, datos.Length);
        uint crc = 0xFFFFFFFF;
        for (int i = 4; i < 8 + datos.Length; i++)
        {
            crc ^= b[i];
            for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
        }
        Entero(b, 8 + datos.Length, ~crc);
        s.Write(b, 0, b.Length);
    }
}
