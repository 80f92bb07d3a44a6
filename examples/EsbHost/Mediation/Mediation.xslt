<mediators>
  <add name="reply">
    <xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
      <xsl:param name="service" />
      <xsl:param name="order" />
      <xsl:template match="/">
        <s:Envelope xmlns:s="http://schemas.xmlsoap.org/soap/envelope/">
          <s:Body>
            <mediated xmlns="urn:mediation">
              <service><xsl:value-of select="$service" /></service>
              <order><xsl:value-of select="$order" /></order>
            </mediated>
          </s:Body>
        </s:Envelope>
      </xsl:template>
    </xsl:stylesheet>
  </add>
</mediators>
