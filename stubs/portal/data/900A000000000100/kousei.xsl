<?xml version="1.0" encoding="UTF-8"?>
<!-- Sample procedure of the portal stand-in (stubs/portal): shows kousei.xml. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="UTF-8"/>
  <xsl:template match="/DataRoot">
    <html><body>
      <h1>構成情報</h1>
      <p>手続ID: <xsl:value-of select="構成情報/管理情報/手続番号/手続ID"/></p>
      <p>申請者: <xsl:value-of select="構成情報/管理情報/申請者連絡先情報/申請者情報/氏名"/></p>
      <ul>
        <xsl:for-each select="構成情報/申請書属性情報">
          <li><xsl:value-of select="申請書様式名称"/> (<xsl:value-of select="申請書ファイル名称"/>)</li>
        </xsl:for-each>
        <xsl:for-each select="構成情報/添付書類属性情報">
          <li><xsl:value-of select="添付書類名称"/> (<xsl:value-of select="添付書類ファイル名称"/>)</li>
        </xsl:for-each>
      </ul>
    </body></html>
  </xsl:template>
</xsl:stylesheet>
