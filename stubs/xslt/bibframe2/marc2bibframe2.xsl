<?xml version="1.0" encoding="UTF-8"?>
<!-- Stand-in for the Library of Congress marc2bibframe2 stylesheet, which can't be had here.
     A small MARCXML to BIBFRAME 2 RDF/XML conversion: per record a bf:Work (title, contributors from 1xx/7xx,
     subjects from 6xx) and a bf:Instance (title, instanceOf, publication statement, ISBNs).
     Parameters: baseuri, idfield (a control field such as 001, or a field and subfield such as 035$a),
     serialization (rdfxml, the only one written). -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform"
    xmlns:marc="http://www.loc.gov/MARC21/slim"
    xmlns:rdf="http://www.w3.org/1999/02/22-rdf-syntax-ns#"
    xmlns:rdfs="http://www.w3.org/2000/01/rdf-schema#"
    xmlns:bf="http://id.loc.gov/ontologies/bibframe/"
    exclude-result-prefixes="marc">
  <xsl:output method="xml" indent="yes" encoding="UTF-8"/>
  <xsl:param name="baseuri" select="'http://example.org/'"/>
  <xsl:param name="idfield" select="'001'"/>
  <xsl:param name="serialization" select="'rdfxml'"/>
  <xsl:variable name="idtag" select="substring($idfield, 1, 3)"/>
  <xsl:variable name="idcode" select="substring-after($idfield, '$')"/>

  <xsl:template match="/">
    <rdf:RDF>
      <xsl:apply-templates select="//marc:record"/>
    </rdf:RDF>
  </xsl:template>

  <xsl:template match="marc:record">
    <xsl:variable name="id">
      <xsl:choose>
        <xsl:when test="$idcode != ''">
          <xsl:value-of select="marc:datafield[@tag = $idtag]/marc:subfield[@code = $idcode]"/>
        </xsl:when>
        <xsl:otherwise>
          <xsl:value-of select="marc:controlfield[@tag = $idtag]"/>
        </xsl:otherwise>
      </xsl:choose>
    </xsl:variable>
    <xsl:variable name="uri" select="concat($baseuri, translate(normalize-space($id), ' ()', ''))"/>
    <xsl:variable name="title" select="normalize-space(concat(marc:datafield[@tag = '245']/marc:subfield[@code = 'a'], ' ', marc:datafield[@tag = '245']/marc:subfield[@code = 'b']))"/>
    <bf:Work rdf:about="{$uri}#Work">
      <bf:title>
        <bf:Title>
          <bf:mainTitle><xsl:value-of select="$title"/></bf:mainTitle>
        </bf:Title>
      </bf:title>
      <xsl:for-each select="marc:datafield[@tag = '100' or @tag = '110' or @tag = '111' or @tag = '700' or @tag = '710' or @tag = '711']">
        <bf:contribution>
          <bf:Contribution>
            <bf:agent>
              <bf:Agent>
                <rdfs:label><xsl:value-of select="normalize-space(marc:subfield[@code = 'a'])"/></rdfs:label>
              </bf:Agent>
            </bf:agent>
          </bf:Contribution>
        </bf:contribution>
      </xsl:for-each>
      <xsl:for-each select="marc:datafield[starts-with(@tag, '6')]">
        <bf:subject>
          <bf:Topic>
            <rdfs:label>
              <xsl:for-each select="marc:subfield[contains('abcdtvxyz', @code)]">
                <xsl:if test="position() &gt; 1">--</xsl:if>
                <xsl:value-of select="normalize-space(.)"/>
              </xsl:for-each>
            </rdfs:label>
          </bf:Topic>
        </bf:subject>
      </xsl:for-each>
      <bf:hasInstance rdf:resource="{$uri}#Instance"/>
    </bf:Work>
    <bf:Instance rdf:about="{$uri}#Instance">
      <bf:instanceOf rdf:resource="{$uri}#Work"/>
      <bf:title>
        <bf:Title>
          <bf:mainTitle><xsl:value-of select="$title"/></bf:mainTitle>
        </bf:Title>
      </bf:title>
      <xsl:for-each select="marc:datafield[@tag = '260' or @tag = '264']">
        <bf:provisionActivityStatement>
          <xsl:value-of select="normalize-space(concat(marc:subfield[@code = 'a'], ' ', marc:subfield[@code = 'b'], ' ', marc:subfield[@code = 'c']))"/>
        </bf:provisionActivityStatement>
      </xsl:for-each>
      <xsl:for-each select="marc:datafield[@tag = '020']/marc:subfield[@code = 'a']">
        <bf:identifiedBy>
          <bf:Isbn>
            <rdf:value><xsl:value-of select="normalize-space(.)"/></rdf:value>
          </bf:Isbn>
        </bf:identifiedBy>
      </xsl:for-each>
    </bf:Instance>
  </xsl:template>
</xsl:stylesheet>
