<?xml version="1.0" encoding="UTF-8"?>
<!-- Sample procedure of the portal stand-in (stubs/portal): shows form 900A000000000100001. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="UTF-8"/>
  <xsl:template match="/DataRoot">
    <html><body>
      <h1>見本申請書</h1>
      <p>氏名: <xsl:value-of select="申請者/氏名"/></p>
      <p>住所: <xsl:value-of select="申請者/住所"/></p>
      <p>件名: <xsl:value-of select="申請内容/件名"/></p>
      <table>
        <tr><th>品名</th><th>数量</th></tr>
        <xsl:for-each select="申請内容/明細">
          <tr><td><xsl:value-of select="品名"/></td><td><xsl:value-of select="数量"/></td></tr>
        </xsl:for-each>
      </table>
    </body></html>
  </xsl:template>
</xsl:stylesheet>
